using System;
using System.Reflection;
using System.Security.Permissions;
using System.Security.Policy;
using System.IO;

namespace Elysium.ComponentLib
{
    /// <summary>
    /// license check utility class
    /// </summary>
    public class ElyLicense
    {
        /// <summary>
        /// check license which has been correctly signed with strong name key.
        /// </summary>
        /// <param name="functionName">
        /// "IsLicenseFileValid"            License existence check function(for CAPTURER)
        /// "IsLicenseFileValidTranslator"  License existence check function(for TRANSLATOR)
        /// </param>
        /// <returns>
        /// True if a license file has found
        /// </returns>
        static public bool InvokeLicenseExistenceCheck(string functionName)
        {
            bool isLicenseFileFound = false;
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            string direcoryPath = Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
            if (direcoryPath != null)
            {
                // the architecture dependent dll is picked from the x64 or x86 folder.
                var architecture = IntPtr.Size == 8 ? "x64" : "x86";
                var archtectureDependentDllPath = Path.Combine(
                    Path.Combine(direcoryPath, architecture),
                    "EllWrapper.dll"
                );

                Assembly assembly = Assembly.LoadFile(
                    archtectureDependentDllPath
                );

                StrongName strongName = GetStrongName(assembly);
                if (strongName != null && strongName.PublicKey.ToString() == PublicKey())
                {
                    // Get "LicenseUtility" class
                    Type licenseUtilityType = assembly.GetType("EllWrapper.LicenseUtility");
                    MethodInfo licenseExistenceCheckMethod = licenseUtilityType.GetMethod(functionName);
                    object licenseUtilityObj = Activator.CreateInstance(licenseUtilityType);
                    // Call "IsLicenseFileValid" or "IsLicenseFileValidTranslator"
                    isLicenseFileFound = (bool)licenseExistenceCheckMethod.Invoke(licenseUtilityObj, null);
                }
            }
            return isLicenseFileFound;
        }

        static StrongName GetStrongName(Assembly assembly)
        {
            AssemblyName assemblyName = assembly.GetName();
            byte[] publicKeyData = assemblyName.GetPublicKey();
            if (publicKeyData == null || publicKeyData.Length == 0)
            {
                return null;
            }
            return new StrongName(new StrongNamePublicKeyBlob(publicKeyData), assemblyName.Name, assemblyName.Version);
        }

        static private string PublicKey()
        {
            #region rdcp_public_key.snk
            // rdcp_public_key.snk
            return "00240000048000009400000006020000002400005253413100040000010001009137AD36E9CB6F77026C64CF94F0FC78611D6D8E47A62C9FF0516E998EF370BAE11210CE911C669D88802F11192CC34B0C6AA0102EDBD4881E03D726C8AD8801EE1E4FE36C20E9C6A585FA3FECB684ED220286D568AB9454DC792D50B0402E16351443208575F067F57E2B194881480540E3B633930EB5AB8A730500CF9552C1";
            #endregion
        }
    }
}
