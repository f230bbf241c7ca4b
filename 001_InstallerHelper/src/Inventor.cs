/*
 * Finds the install folder for a given release number. It scans the subkeys of a vendor key under
 * HKLM for a name containing "RegistryVersion" plus a number derived from that release. It returns
 * the first non-empty Location it finds, or an empty string when nothing matches or any exception
 * occurs.
 */
using System.Linq;

using Microsoft.Win32;

namespace InstallerHelper
{
    public static class Inventor
    {
        public static string GetInventorInstallDir(string version)
        {
            try
            {
                using (var subKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Autodesk\Inventor"))
                {
                    if (subKey != null)
                    {
                        foreach (var subSubKeyName in subKey.GetSubKeyNames())
                        {
                            // For example, version "2024" maps to 28 and matches subkey names
                            // containing "RegistryVersion28" in any letter case; a non-numeric
                            // version maps to -1.
                            if (subSubKeyName.IndexOf(string.Format("RegistryVersion{0}", GetInternalVersion(version)), System.StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                // Reads Location through the full key path with "" as the default,
                                // so a missing value is skipped and the scan continues.
                                string path = (string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Autodesk\Inventor\" + subSubKeyName, "Location", "");
                                if (!string.IsNullOrEmpty(path))
                                {
                                    return path;
                                }
                            }
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }

            return "";
        }

        private static int GetInternalVersion(string versionString)
        {
            if (int.TryParse(versionString, out var version))
            {
                return version - 1996;
            }
            else
            {
                return -1;
            }
        }
    }
}
