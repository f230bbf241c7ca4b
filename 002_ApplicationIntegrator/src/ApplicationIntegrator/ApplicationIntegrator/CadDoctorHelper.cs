/*
 * Finds two tool installations from local-machine registry entries. The suite installation comes
 * from a product key's Location value, and its executable path is derived from that location on
 * demand. The standalone tool comes from its uninstall entry: GetCadDoctorInstallations collects
 * candidates and GetLatestInstalledCadDoctor picks the newest by ProductVersion. It returns null
 * when nothing is found.
 */
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Elysium.ApplicationIntegrator
{
    public static class CadDoctorHelper
    {
        public class CadDoctorInstallation
        {
            public string ExecutablePath { get; internal set; }

            public ProductVersion ProductVersion { get; internal set; }
        }

        public class QfmStudioInstallation
        {
            public string Location { get; set; }

            /// <summary>
            /// Rebuilt from Location on every read. The getter does not check that the file exists.
            /// </summary>
            public string CadDoctorExePath
            {
                get { return Path.Combine(Location, @"CADDoctor\bin.x64\CADdoctor.exe"); }
            }
        }


        public static QfmStudioInstallation GetQfmStudioInstallation()
        {
            var qfmStudio = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Elysium\QFM Studio");
            if (qfmStudio == null)
            {
                return null;
            }

            var location = qfmStudio.GetValue("Location") as string;
            qfmStudio.Close();
            // A Location value of a non-string type also counts as absent, because "as string"
            // yields null for it.
            if (location == null)
            {
                return null;
            }

            var installationInfo = new QfmStudioInstallation
            {
                Location = location,
            };

            return installationInfo;
        }

        public static CadDoctorInstallation GetLatestInstalledCadDoctor()
        {
            // The scan keeps the first entry and replaces it whenever IsNewerThan returns true for
            // a later one. The list holds at most one entry, so the result is that entry or null.
            var installations = GetCadDoctorInstallations();

            CadDoctorInstallation latest = null;
            installations.ForEach(
                installation =>
                    {
                        if (latest == null)
                        {
                            latest = installation;
                        }
                        else
                        {
                            if (installation.ProductVersion.IsNewerThan(latest.ProductVersion))
                            {
                                latest = installation;
                            }
                        }
                    });

            return latest;
        }

        static List<CadDoctorInstallation> GetCadDoctorInstallations()
        {
            var installationList = new List<CadDoctorInstallation>();

            // NOTE: The installation is read from the product's uninstall registry entry.
            const string cadDoctorUninstallKeyPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{84A8D8AD-8B8F-4C7A-B07A-A6BEFF870E22}";
            // Registry.GetValue with a full hive path returns null when the key is missing, and
            // the null default covers a missing value, so an absent entry leaves the list empty.
            var installLocation = Registry.GetValue(cadDoctorUninstallKeyPath, "InstallLocation", null) as string;
            if (installLocation != null)
            {
                var version = Registry.GetValue(cadDoctorUninstallKeyPath, "DisplayVersion", null) as string;
                if (version != null)
                {
                    // bin is tried first. The bin.x64 fallback is not checked, so an entry is
                    // added whenever both registry values are present.
                    var executablePath = System.IO.Path.Combine(installLocation, @"bin\CADdoctor.exe");
                    if (!File.Exists(executablePath))
                    {
                        executablePath = System.IO.Path.Combine(installLocation, @"bin.x64\CADdoctor.exe");
                    }

                    installationList.Add(new CadDoctorInstallation()
                    {
                        ExecutablePath = executablePath,
                        ProductVersion = new ProductVersion(version),
                    });
                }
            }

            return installationList;
        }
    }
}
