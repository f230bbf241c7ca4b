using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace InstallerHelper
{
    public class ATS
    {
        /// <summary>
        /// The version is turned into its rank and then one step back, e.g. "EX6.2.1" gives 3, then
        /// 2, then "EX6.1". An unrecognised string ranks as 1, so it yields "EX5.2.5".
        /// </summary>
        public static string PreviousDisplayVersion(string installerVersion)
        {
            var innerVersion = AtsInnerVersion(installerVersion);
            // the oldest known release has no previous one
            return innerVersion == 0 ? "" : AtsDisplayVersion(innerVersion - 1);
        }

        /// <summary>
        /// With no InstalledVersion recorded, installation is always allowed.
        /// </summary>
        public static int IsAllowInstallation(string installerVersion)
        {
            var oldVersion = GetLatestAtsRegistryValue("InstalledVersion");
            if (string.IsNullOrEmpty(oldVersion))
            {
                return 1;
            }

            // The rank gap from the installed version to the installer decides. Installing EX6.2
            // (3) over EX6.0 (1) gives 2 and is refused, while EX6.1 (2) over EX6.0 gives 1 and is
            // allowed. Downgrades give a negative gap and pass.
            if (AtsInnerVersion(installerVersion) - AtsInnerVersion(oldVersion) >= 2)
            {
                // cannot upgrade two times
                return 0;
            }

            return 1;
        }

        public static int IsInstallConfExist()
        {
            // A missing file, a missing INSTDIR line or an empty "set INSTDIR=" all give 0.
            return GetInstallConfContent("INSTDIR") != "" ? 1 : 0;
        }

        /// <summary>
        /// Returns the text after the first '=' on the first line that begins exactly with "set
        /// KEY=". The match is case-sensitive and allows no leading spaces. Any failure gives "".
        /// </summary>
        public static string GetInstallConfContent(string keyName)
        {
            var installDir = GetAtsInstallDir();
            try
            {
                if (!string.IsNullOrEmpty(installDir))
                {
                    using (var sr = new StreamReader(Path.Combine(installDir, "install_conf.bat")))
                    {
                        string line;
                        while ((line = sr.ReadLine()) != null)
                        {
                            if (line.StartsWith($"set {keyName}="))
                            {
                                var value = line.Substring(line.IndexOf("=") + 1);
                                // A RESOURCE_OPTION of "0" is reported as "1".
                                if (keyName == "RESOURCE_OPTION" && value == "0")
                                {
                                    value = "1";
                                }

                                return value;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        private static string GetAtsInstallDir()
        {
            return GetLatestAtsRegistryValue("Location");
        }

        /// <summary>
        /// Sorts the subkeys of the Installations key by name, ordinal and ignoring case, and reads
        /// the value from the last one. The sort is textual, so "10" sorts before "9". With no
        /// subkeys, Last() throws, and the catch turns this into "". A value that is not a string
        /// also throws in the cast and gives "".
        /// </summary>
        private static string GetLatestAtsRegistryValue(string registryKey)
        {
            var atsInstallKey = $@"SOFTWARE\Elysium\TransServer\Installations";
            try
            {
                using (var atsInstallInfo = Registry.LocalMachine.OpenSubKey(atsInstallKey))
                {
                    if (atsInstallInfo != null)
                    {
                        var subKey = atsInstallInfo.GetSubKeyNames().OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList().Last();
                        if (subKey != null)
                        {
                            var value = Registry.GetValue($@"HKEY_LOCAL_MACHINE\{atsInstallKey}\{subKey}",
                                registryKey, "");
                            return (string)value;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        /// <summary>
        /// Follow ATS version comparison rule
        /// </summary>
        private static int AtsInnerVersion(string installerVersion)
        {
            // EX5.2.5
            // EX6.1.0.1
            Regex exInstallerRegex = new Regex(@"(EX\d+\.\d+)", RegexOptions.IgnoreCase);
            var match = exInstallerRegex.Match(installerVersion);
            if (match.Success)
            {
                switch (match.Result("$1").ToUpper())
                {
                    case "EX5.2":
                        return 0;
                    case "EX6.0":
                        return 1;
                    case "EX6.1":
                        return 2;
                    case "EX6.2":
                        return 3;
                    case "EX7.0":
                        return 4;
                }
            }

            //default
            return 1;
        }

        /// <summary>
        /// Maps a rank back to its name. EX5.2 comes back with its patch level as "EX5.2.5". Ranks
        /// outside 0–4 give "EX6.0".
        /// </summary>
        private static string AtsDisplayVersion(int innerVersion)
        {
            switch (innerVersion)
            {
                case 0:
                    return "EX5.2.5";
                case 1:
                    return "EX6.0";
                case 2:
                    return "EX6.1";
                case 3:
                    return "EX6.2";
                case 4:
                    return "EX7.0";
            }

            return "EX6.0";
        }
    }
}
