/*
 * Locates two installed components through the Windows registry. GetInstallation reads an install
 * folder from a key under HKLM, trying the 32-bit registry view if the native one is missing, and
 * AdcInstallation then reads the scenario folder from an ini file under that folder.
 * AdtInstallation keeps static key settings: Initialize sets them, TargetSoftwareKey builds a path
 * from them, and FindAdtInstallation opens that path. CreateAdtInstallation then copies the key's
 * values and resolves the feature flag, preferring the current user's setting over the machine's.
 * Initialize should run before FindAdtInstallation, because the key path depends on the state it
 * sets.
 */
using System;
using System.IO;

using Microsoft.Win32;

namespace InstallerHelper
{
    public class AdcHelper
    {
        public class AdcInstallation
        {
            public string InstallDir { get; private set; }

            public string ScenarioDirectory { get; private set; }

            /// <summary>
            /// ScenarioDirectory stays null when the ini file is absent or has no line starting
            /// with the prefix; only the first matching line is used, so
            /// "ScenarioFolder=D:\Scenarios" yields "D:\Scenarios".
            /// </summary>
            public AdcInstallation(string location)
            {
                InstallDir = location;

                var path = Path.Combine(InstallDir, "config", "DesktopController.ini");
                if (!File.Exists(path))
                {
                    return;
                }

                foreach (var line in File.ReadAllLines(path))
                {
                    if (line.StartsWith("ScenarioFolder="))
                    {
                        var parts = line.Split('=');
                        if (parts.Length <= 1)
                        {
                            break;
                        }

                        ScenarioDirectory = parts[1];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when neither key exists, when Location is missing or not a string, or when
        /// it is empty; otherwise it builds the installation object from Location.
        /// </summary>
        public static AdcInstallation GetInstallation()
        {
            var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Elysium\ASFALIS_Controller");
            if (key == null)
            {
                // The Wow6432Node path is where 32-bit installers write on 64-bit Windows, so it
                // is checked only after the native path misses.
                key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Wow6432Node\Elysium\ASFALIS_Controller");
                if (key == null)
                {
                    return null;
                }
            }

            // Whichever of the two keys was opened, it is disposed when this block ends.
            using (key)
            {
                // The type pattern rejects a missing value and a non-string value such as a DWORD,
                // and both fall through to return null.
                if (key.GetValue("Location") is string location)
                {
                    if (string.IsNullOrEmpty(location))
                    {
                        return null;
                    }

                    return new AdcInstallation(location);
                }
            }

            return null;
        }
    }

    public class AdtInstallation
    {
        public string ApplicationUsers { get; set; }
        public string Location { get; set; }
        public ProductVersion ProductVersion { get; set; }
        public string ProductMode { get; set; }
        public string ProductName { get; set; }
        public string ProgramMenuDirectoryName { get; set; }
        public string RootMenuName { get; set; }

        public string AsfalisProcExePath => Path.Combine(Location, @"bin\AsfalisProc.exe");

        public bool IsAsfalisFeatureEnabled { get; set; }

        public static readonly string ApplicationDefault = "SmartLauncher";

        /// <summary>
        /// Holds ApplicationDefault until Initialize is called with a non-empty application name.
        /// </summary>
        public static string Application { get; private set; } = ApplicationDefault;

        public static string Company { get; private set; }

        public static string Series { get; private set; }

        /// <summary>
        /// With Series "S" this gives "\S", and with a null or empty Series it gives "", so no
        /// empty path segment is added.
        /// </summary>
        private static string SeriesKey => string.IsNullOrEmpty(Series) ? string.Empty : ("\\" + Series);

        private static string CompanyAndSeriesKey => Company + SeriesKey;

        private static string TargetSoftwareKeyWithoutVersion
        {
            // For example, Company "C", Series "S" and Application "A" give SOFTWARE\C\S\A.
            get { return @"SOFTWARE\" + CompanyAndSeriesKey + @"\" + Application; }
        }

        private static string TargetSoftwareKey
        {
            get
            {
                // The version segment is appended only when both conditions hold: Initialize("C",
                // "", "A", "2") gives SOFTWARE\C\A\2, while Initialize("C", "", "", "2") leaves
                // the version off.
                return !string.IsNullOrEmpty(Version) && _modifyProductInfo
                           ? TargetSoftwareKeyWithoutVersion + @"\" + Version
                           : TargetSoftwareKeyWithoutVersion;
            }
        }

        public static string Version { get; private set; }

        private static bool _modifyProductInfo = false;
        public static bool IsModifiedProductInfo => _modifyProductInfo;

        public static void Initialize(string company, string series, string application = "", string version = "")
        {
            Company = company;
            // With an empty series and an empty company, Series keeps whatever value it had
            // before; with an empty series and a non-empty company, it is cleared.
            if (string.IsNullOrEmpty(series))
            {
                if (!string.IsNullOrEmpty(company))
                {
                    Series = string.Empty;
                }
            }
            else
            {
                Series = series;
            }

            Application = string.IsNullOrEmpty(application) ? ApplicationDefault : application;
            Version = version;

            // An application name passed explicitly as ApplicationDefault counts as unmodified,
            // the same as passing none.
            _modifyProductInfo = !string.IsNullOrEmpty(application) && application != ApplicationDefault;
        }

        /// <summary>
        /// A missing or non-string value becomes null, and a null version string gives a
        /// ProductVersion of 0.0.0.0.
        /// </summary>
        private static AdtInstallation CreateAdtInstallation(RegistryKey adt)
        {
            var adtInstallation = new AdtInstallation
            {
                ApplicationUsers = adt.GetValue("ApplicationUsers") as string,
                Location = adt.GetValue("Location") as string,
                ProductVersion = new ProductVersion(adt.GetValue("ProductVersion") as string),
                ProductMode = adt.GetValue("ProductMode") as string,
                ProductName = adt.GetValue("ProductName") as string,
                ProgramMenuDirectoryName = adt.GetValue("ProgramMenuDirectoryName") as string,
                RootMenuName = adt.GetValue("RootMenuName") as string,
            };

            // isFound is set only when the user key holds a string value, so a user key that
            // exists without that value still falls back to the machine setting.
            var isFound = false;
            // まずはユーザーレベルでの設定を探す
            var usersKey =
                Registry.CurrentUser.OpenSubKey(
                    $@"SOFTWARE\Elysium\{adtInstallation.ProductName}\Flags");
            if (usersKey != null)
            {
                var usersValue = usersKey.GetValue("UseAsfalisFeature") as string;
                usersKey.Close();
                if (usersValue != null)
                {
                    // Only the exact string "1" enables the feature; any other string disables it,
                    // and if neither level has the value it stays false.
                    adtInstallation.IsAsfalisFeatureEnabled = usersValue == "1";
                    isFound = true;
                }
            }

            if (!isFound)
            {
                // ユーザーレベルがなければ、マシンレベルでの設定
                var machineKey =
                    Registry.LocalMachine.OpenSubKey(
                        $@"SOFTWARE\Elysium\{adtInstallation.ProductName}\Flags");
                if (machineKey != null)
                {
                    var machineValue = machineKey.GetValue("UseAsfalisFeature") as string;
                    machineKey.Close();
                    if (machineValue != null)
                    {
                        adtInstallation.IsAsfalisFeatureEnabled = machineValue == "1";
                    }
                }
            }

            return adtInstallation;
        }

        /// <summary>
        /// CreateAdtInstallation reads every value inside the using block, before the key is
        /// disposed; null is returned when the key built from the Initialize settings does not
        /// exist.
        /// </summary>
        public static AdtInstallation FindAdtInstallation()
        {
            using (var target = Registry.LocalMachine.OpenSubKey(TargetSoftwareKey))
            {
                return target == null ? null : CreateAdtInstallation(target);
            }
        }
    }
}
