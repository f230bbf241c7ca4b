/*
 * Holds a process-wide product identity (company, series, application, version) and builds an
 * installation record from the local-machine registry key that identity selects. Initialize should
 * run before FindAdtInstallation. TargetSoftwareKey is rebuilt from the static properties each
 * time it is read, so without Initialize the defaults choose the key. CreateAdtInstallation copies
 * the key's values and resolves the feature flag from current-user settings first, then
 * local-machine settings. StartProc then launches the helper executable found under the record's
 * Location.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Elysium.ApplicationIntegrator
{
    public class AdtInstallation
    {
        private const string companyDefault = "Elysium";
        private const string seriesDefault = "3DxSuite";
        public static readonly string ApplicationDefault = "SmartLauncher";
        public static readonly string VersionDefault = "EX9.1";

        public static string Company { get; private set; } = companyDefault;
        public static string Series { get; private set; } = seriesDefault;
        public static string Application { get; private set; } = ApplicationDefault;
        public static string Version { get; private set; } = VersionDefault;

        private static bool _modifyProductInfo = false;
        private static bool _modifyCompanyAndSeries = false;

        /// <summary>
        /// An empty series drops the segment entirely: company "C" with series "S" gives "C\S", and
        /// with an empty series just "C".
        /// </summary>
        private static string SeriesKey => string.IsNullOrEmpty(Series) ? string.Empty : ("\\" + Series);
        private static string CompanyAndSeriesKey => Company + SeriesKey;

        private static string TargetSoftwareKeyWithoutVersion => "SOFTWARE\\" + CompanyAndSeriesKey + "\\" + Application;
        /// <summary>
        /// The version segment is added only when Initialize marked the product info as modified,
        /// so the default product's key ends at the application name even though Version holds the
        /// default. Example: Initialize("C", "", "App", "2") leaves Series empty because a company
        /// was given, marks the product modified and yields SOFTWARE\C\App\2.
        /// </summary>
        private static string TargetSoftwareKey => string.IsNullOrEmpty(Version) || !IsModifiedProductInfo
            ? TargetSoftwareKeyWithoutVersion
            : TargetSoftwareKeyWithoutVersion + "\\" + Version;

        public static bool IsModifiedProductInfo { get { return _modifyProductInfo; } }
        public static bool IsModifiedCompanyAndSeries { get { return _modifyCompanyAndSeries; } }

        public string ApplicationUsers { get; set; }

        public string ProductMode { get; set; }

        public string Location { get; set; }

        public string ProductName { get; set; }

        public ProductVersion ProductVersion { get; set; }

        public string ProgramMenuDirectoryName { get; set; }

        public string RootMenuName { get; set; }

        public bool IsAsfalisFeatureEnabled { get; set; }

        public string AsfalisProcExePath { get => Path.Combine(Location, @"bin\AsfalisProc.exe"); }

        /// <summary>
        /// Empty arguments fall back to defaults, except series: a company given without a series
        /// makes Series empty, so the key has no series segment. The modification flags compare the
        /// raw arguments, so passing the default company explicitly still counts as unmodified.
        /// </summary>
        public static void Initialize(string company = "", string series = "", string application = "", string version = "")
        {
            Company = string.IsNullOrEmpty(company) ? companyDefault : company;
            Application = string.IsNullOrEmpty(application) ? ApplicationDefault : application;
            if (string.IsNullOrEmpty(series))
            {
                Series = string.IsNullOrEmpty(company) ? seriesDefault : string.Empty;
            }
            else
            {
                Series = series;
            }
            // Version is taken as passed and may be empty. Only the block below fills in the
            // default, and only when every other argument is empty or equal to its default.
            Version = version;

            // use the default version when no version is given for the default product
            if (string.IsNullOrEmpty(version)
                && (string.IsNullOrEmpty(company) || company == companyDefault)
                && (string.IsNullOrEmpty(series) || series == seriesDefault)
                && (string.IsNullOrEmpty(application) || application == ApplicationDefault))
            {
                Version = VersionDefault;
            }

            // && binds tighter than ||, so each clause reads "given and different from the
            // default".
            _modifyCompanyAndSeries = !string.IsNullOrEmpty(company) && company != companyDefault
                || !string.IsNullOrEmpty(series) && series != seriesDefault;
            _modifyProductInfo = _modifyCompanyAndSeries
                || !string.IsNullOrEmpty(application) && application != ApplicationDefault;
        }

        /// <summary>
        /// Only the first path goes into /TargetPath, and additionalArgs is appended only when at
        /// least one path exists. The full list goes into a new temp file, one path per line,
        /// passed by /TargetPathList. Example: command "Open" with paths a and b gives
        /// /Command:Open "/TargetPath:a" "/TargetPathList:&lt;temp file&gt;". An empty sequence
        /// gives just /Command:Open.
        /// </summary>
        public void StartProc(string command, System.Collections.Generic.IEnumerable<string> selectedPaths, string additionalArgs = null)
        {
            var targetPath = selectedPaths.FirstOrDefault();
            var procArgs = $"/Command:{command}";

            if (!string.IsNullOrEmpty(targetPath))
            {
                procArgs += $" \"/TargetPath:{targetPath}\"";

                var combinedStringBuilder = new StringBuilder();
                foreach (var selectedFilePath in selectedPaths)
                {
                    combinedStringBuilder.AppendLine(selectedFilePath);
                }

                var pathListFilePath = System.IO.Path.GetTempFileName();
                System.IO.File.WriteAllText(pathListFilePath, combinedStringBuilder.ToString());
                procArgs += $" \"/TargetPathList:{pathListFilePath}\"";

                if (!string.IsNullOrEmpty(additionalArgs))
                {
                    procArgs += $" {additionalArgs}";
                }
            }

            try
            {
                // The process handle is disposed at once and the child is not waited on. A failure
                // to start is shown in a message box instead of propagating to the caller.
                Process.Start(AsfalisProcExePath, procArgs)?.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Missing values become null through "as string", and ProductVersion is built from a
        /// possibly null string. The flags path uses the static Company and the ProductName read
        /// here, not Series or Application.
        /// </summary>
        private static AdtInstallation CreateAdtInstallation(RegistryKey adt)
        {
            var installation = new AdtInstallation()
            {
                ApplicationUsers = adt.GetValue("ApplicationUsers") as string,
                Location = adt.GetValue("Location") as string,
                ProductVersion = new ProductVersion(adt.GetValue("ProductVersion") as string),
                ProductMode = adt.GetValue("ProductMode") as string,
                ProductName = adt.GetValue("ProductName") as string,
                ProgramMenuDirectoryName = adt.GetValue("ProgramMenuDirectoryName") as string,
                RootMenuName = adt.GetValue("RootMenuName") as string,
            };

            // read UseAsfalisFeature from the current user first, then from the local machine
            string flagsRegKeyPath = string.Format(@"SOFTWARE\{0}\{1}\Flags", Company, installation.ProductName);
            // A current-user string value wins even when it turns the feature off. Local machine
            // is consulted only when current user has no such value. Any value other than "1"
            // means disabled, and with neither value the flag stays false.
            var isCurrentUserValueFound = false;
            var hkcu = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(flagsRegKeyPath);
            if (hkcu != null)
            {
                var hkcuValue = hkcu.GetValue("UseAsfalisFeature") as string;
                hkcu.Close();
                if (hkcuValue != null)
                {
                    installation.IsAsfalisFeatureEnabled = hkcuValue == "1";
                    isCurrentUserValueFound = true;
                }
            }
            if (!isCurrentUserValueFound)
            {
                var hklm = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(flagsRegKeyPath);
                if (hklm != null)
                {
                    var hklmValue = hklm.GetValue("UseAsfalisFeature") as string;
                    hklm.Close();
                    if (hklmValue != null)
                    {
                        installation.IsAsfalisFeatureEnabled = hklmValue == "1";
                    }
                }
            }

            return installation;
        }

        public static AdtInstallation FindAdtInstallation()
        {
            // The key is disposed only after CreateAdtInstallation has read from it. A key that
            // doesn't exist gives null.
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(TargetSoftwareKey))
            {
                if (key != null)
                {
                    return CreateAdtInstallation(key);
                }
            }

            return null;
        }
    }
}
