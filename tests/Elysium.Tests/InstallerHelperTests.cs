/*
 * Checks the installer helper's static lookups and file writers against registry values and files
 * that each test creates itself. Seed writes a string value under the local-machine or
 * current-user hive and records the top two segments of the key path. Dir and FileAt build real
 * folders and files under a temp root that belongs to one test instance. Dispose deletes the
 * recorded registry branches and that root, so what one fact seeds is gone before the next one
 * runs. The facts cover install-path lookup by numeric CAD ID and version text, product discovery,
 * start batches and plug-in files, environment batches, shortcut names and files, version rules
 * for the server installer, file-type checks by header and the case where nothing is installed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using InstallerHelper;
using Microsoft.Win32;
using Xunit;

namespace Elysium.Tests
{
    /// <summary>
    /// 001 InstallerHelper. Keys are seeded in the test run's own Mono registry (no 32/64-bit views there:
    /// a key lives where it is written, so it is seeded at the path the code reads) and deleted afterwards.
    /// </summary>
    public class InstallerHelperTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each fact, so each fact gets its own GUID folder, and
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "InstallerHelperTests_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Holds one entry per branch to delete, written as "hive name|first\second". Being a set,
        /// it turns many seeds under one branch into a single deletion.
        /// </summary>
        private readonly HashSet<string> _seeded = new HashSet<string>();

        private void Seed(RegistryKey hive, string subKey, string name, string value)
        {
            using (var key = hive.CreateSubKey(subKey))
            {
                key.SetValue(name, value);
            }

            // Only the first two segments are recorded, so subKey needs at least two. A seed at
            // SOFTWARE\X\Y\Z is recorded as SOFTWARE\X, and Dispose removes that whole branch.
            var parts = subKey.Split('\\');
            _seeded.Add(hive.Name + "|" + parts[0] + "\\" + parts[1]);
        }

        /// <summary>
        /// Overload for the local-machine hive, which every seed that names no hive uses.
        /// </summary>
        private void Seed(string subKey, string name, string value)
        {
            Seed(Registry.LocalMachine, subKey, name, value);
        }

        /// <summary>
        /// Returns the created folder's full path, so a folder that really exists can be seeded as
        /// an install location.
        /// </summary>
        private string Dir(params string[] parts)
        {
            var path = Path.Combine(_root, Path.Combine(parts));
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// Creates the parent folders first, so a file can be written at any depth under the root.
        /// An empty text is enough where the caller only needs the file to exist.
        /// </summary>
        private string FileAt(string text, params string[] parts)
        {
            var path = Path.Combine(_root, Path.Combine(parts));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            foreach (var seeded in _seeded)
            {
                // The hive comes from the prefix before '|'. An entry that does not start with the
                // current user's hive name is deleted from the local-machine hive.
                var hive = seeded.StartsWith(Registry.CurrentUser.Name) ? Registry.CurrentUser : Registry.LocalMachine;
                // Passing false means a branch that is already gone does not make disposal throw.
                hive.DeleteSubKeyTree(seeded.Substring(seeded.IndexOf('|') + 1), false);
            }

            if (Directory.Exists(_root))
            {
                Directory.Delete(_root, true);
            }
        }

        [Fact]
        public void FindsInstalledCadsInRegistry()
        {
            // For ID 104, both seeds point at created folders that have a bin launcher file
            // inside. The expected result is the launcher file's path, not the folder.
            Seed(@"SOFTWARE\PTC\Pro/ENGINEER\wildfire5\M060", "InstallDir", Dir("proe"));
            var proe1Bat = FileAt("", "proe", "bin", "proe1.bat");
            Seed(@"SOFTWARE\PTC\PTC Creo Parametric\7.0.2.0", "InstallDir", Dir("creo"));
            var parametricBat = FileAt("", "creo", "bin", "parametric.bat");
            // These seeds hold literal paths that are never created, so these lookups are expected
            // to work from the registry text alone.
            Seed(@"SOFTWARE\SolidWorks\SOLIDWORKS 2020\Setup", "SolidWorks Folder", @"C:\SOLIDWORKS\");
            Seed(@"SOFTWARE\Unigraphics Solutions\Installed Applications", "Unigraphics V1880", @"C:\Siemens\NX1880\NXBIN\ugraf.exe");
            Seed(@"SOFTWARE\Unigraphics Solutions\NX\8.0", "UGII_BASE_DIR", @"C:\Siemens\NX8\");
            // ID 117 reads two values from the same key. The expected result is the seeded folder
            // with \code\bin appended.
            Seed(@"SOFTWARE\Dassault Systemes\B28\0", "OSNAME", "WIN64");
            Seed(@"SOFTWARE\Dassault Systemes\B28\0", "DEST_FOLDER_OSDS", Dir("B28", "win_b64"));
            // For ID 195 the second value holds only a folder name, taken from a created path by
            // GetFileName. The expected result joins Path and that name with a backslash.
            Seed(@"SOFTWARE\Dassault Systemes\V6\R2019x\Desktop\0", "Path", Dir("R2019x"));
            Seed(@"SOFTWARE\Dassault Systemes\V6\R2019x\Desktop\0", "Osds", Path.GetFileName(Dir("R2019x", "win_b64")));
            Seed(@"SOFTWARE\Siemens Corp.\NX I-deas\6", null, @"C:\Ideas\");
            Seed(@"SOFTWARE\CoCreate\SolidDesigner\19.0.1", "PathName", @"C:\CoCreate");
            Seed(@"SOFTWARE\Autodesk\Inventor\RegistryVersion23.0", "Location", @"C:\Autodesk\Inventor 2019\");

            // The version text picks the seeded key: "wildfire5" and "7.0" reach two different ID
            // 104 launchers, and "7.0" is expected to match the key named 7.0.2.0.
            Assert.Equal(proe1Bat, Common.GetCadInstalledPath("104", "wildfire5"));
            Assert.Equal(parametricBat, Common.GetCadInstalledPath("104", "7.0"));
            // The expected values show how each result is shaped. ID 109 returns the folder
            // unchanged, with its trailing backslash. ID 114 drops the executable and its folder
            // from a value that ends in an .exe, and trims the trailing backslash from the
            // base-directory value. ID 103 also trims it, and ID 112 appends binx64.
            Assert.Equal(@"C:\SOLIDWORKS\", Common.GetCadInstalledPath("109", "2020"));
            Assert.Equal(@"C:\Siemens\NX1880", Common.GetCadInstalledPath("114", "1880"));
            Assert.Equal(@"C:\Siemens\NX8", Common.GetCadInstalledPath("114", "8.0"));
            Assert.Equal(Path.Combine(_root, "B28", "win_b64") + @"\code\bin", Common.GetCadInstalledPath("117", "B28"));
            Assert.Equal(Path.Combine(_root, "R2019x") + @"\win_b64", Common.GetCadInstalledPath("195", "R2019x"));
            Assert.Equal(@"C:\Ideas", Common.GetCadInstalledPath("103", "6"));
            Assert.Equal(Path.Combine(@"C:\CoCreate", "binx64"), Common.GetCadInstalledPath("112", "19.0"));
            // The lookup is asked for release "2019", but the seeded key is named
            // RegistryVersion23.0, so one is expected to map onto the other.
            Assert.Equal(@"C:\Autodesk\Inventor 2019\", Inventor.GetInventorInstallDir("2019"));
        }

        [Fact]
        public void FindsElysiumInstallationsInRegistry()
        {
            Seed(@"SOFTWARE\Elysium\ASFALIS_Controller", "Location", Dir("adc"));
            // The scenario folder is expected to be read from the [Settings] section of
            // config\DesktopController.ini under the seeded install folder; this file uses \n line
            // endings.
            FileAt("[Settings]\nScenarioFolder=D:\\Scenarios\n", "adc", "config", "DesktopController.ini");
            // Location, version and name are three values on the same key.
            Seed(@"SOFTWARE\Elysium\SmartLauncher", "Location", @"C:\SmartLauncher");
            Seed(@"SOFTWARE\Elysium\SmartLauncher", "ProductVersion", "3.1.2.45");
            Seed(@"SOFTWARE\Elysium\SmartLauncher", "ProductName", "ASFALIS");
            Seed(@"SOFTWARE\Elysium\ASFALIS\Flags", "UseAsfalisFeature", "0");
            // The same flag path is seeded under the current user with the opposite value. Its
            // cleanup entry starts with the current-user hive name, so Dispose removes it from
            // that hive.
            Seed(Registry.CurrentUser, @"SOFTWARE\Elysium\ASFALIS\Flags", "UseAsfalisFeature", "1");

            var adc = AdcHelper.GetInstallation();
            Assert.Equal(Path.Combine(_root, "adc"), adc.InstallDir);
            Assert.Equal(@"D:\Scenarios", adc.ScenarioDirectory);

            // Initialize runs before FindAdtInstallation and takes the same vendor string as the
            // seeded registry branch.
            AdtInstallation.Initialize("Elysium", "");
            var adt = AdtInstallation.FindAdtInstallation();
            Assert.Equal(@"C:\SmartLauncher", adt.Location);
            Assert.Equal("3.1.2", adt.ProductVersion.ProductVersionString);
            // the user's flag wins over the machine's
            Assert.True(adt.IsAsfalisFeatureEnabled);
        }

        [Fact]
        public void WritesStartBatchesAndPluginFiles()
        {
            var app = Dir("app");
            var plugin = Dir("plugin");
            // An empty parameter map means no extra configuration files.
            var none = new Dictionary<string, string>();

            // The ID 104 plug-in folder is created beforehand. Version "creo30" is expected to
            // resolve to it, and the config file written under app must name the DLL inside it.
            var creoPlugin = Dir("plugin", "104", "Creo3");
            var creoBat = Common.CreateStartCadBatch("104", @"C:\Creo\bin\parametric.bat", "creo30", app, plugin, none);
            Assert.Equal(Common.GetStartCadBatchPath("104", app, "creo30"), creoBat);
            // The batch calls the launcher in quotes and passes on every argument through %*.
            Assert.Contains(@"""C:\Creo\bin\parametric.bat"" %*", File.ReadAllText(creoBat));
            Assert.Contains("EXEC_FILE " + Path.Combine(creoPlugin, "dll", "PDMProe.dll"),
                File.ReadAllText(Path.Combine(app, "Creo", "creo30", "protk.dat")));

            // No plug-in folder is created for ID 109, yet a batch is still expected, starting the
            // executable inside the given folder.
            var swBat = Common.CreateStartCadBatch("109", @"C:\SOLIDWORKS", "2020", app, plugin, none);
            Assert.Equal(Common.GetStartCadBatchPath("109", app, "2020"), swBat);
            Assert.Contains(Path.Combine(@"C:\SOLIDWORKS", "SLDWORKS.exe"), File.ReadAllText(swBat));

            var nxPlugin = Dir("plugin", "114", "NX1880");
            // The map is keyed by the first configuration key of ID 114 and holds a file path. The
            // copy written under app is expected to contain that file's text, a newline and then
            // the plug-in folder.
            var nxParameters = new Dictionary<string, string>
            {
                { Common.GetCadConfigurationKeyList("114")[0], FileAt(@"C:\custom\addon", "custom.dat") }
            };
            var nxBat = Common.CreateStartCadBatch("114", @"C:\Siemens\NX1880", "ug1880", app, plugin, nxParameters);
            Assert.Equal(Common.GetStartCadBatchPath("114", app, "ug1880"), nxBat);
            Assert.Contains(@"set UGRAF_PATH=%UGII_BASE_DIR%\nxbin\ugraf.exe", File.ReadAllText(nxBat));
            Assert.Equal(@"C:\custom\addon" + Environment.NewLine + nxPlugin,
                File.ReadAllText(Path.Combine(app, "NX1880_custom.dat")));

            // a 32-bit CATIA V5: the plug-in's intel_a folder goes into the merged environment
            Dir("plugin", "117", "R28", "FBT");
            var osds = Dir("B28", "intel_a");
            var v5Parameters = new Dictionary<string, string>
            {
                { Common.GetCadConfigurationKeyList("117")[0], FileAt("CATDLLPath=C:\\cat\\code\\bin\nLANG=C\n", "env.txt") }
            };
            // The folder passed as the install path is the OSDS folder plus \code\bin. The batch
            // is expected to set ELYSIUM_FOLDER_OSDS to the OSDS folder itself.
            var v5Bat = Common.CreateStartCadBatch("117", osds + @"\code\bin", "B28", app, plugin, v5Parameters);
            Assert.Equal(Common.GetStartCadBatchPath("117", app, "B28"), v5Bat);
            Assert.Contains("set ELYSIUM_FOLDER_OSDS=" + osds, File.ReadAllText(v5Bat));
            // Version B28 is expected as R28 in both the plug-in and output folder names. In the
            // merged file, the plug-in's intel_a\code\bin is added to CATDLLPath after a
            // semicolon, and LANG=C is copied unchanged.
            var v5Env = File.ReadAllLines(Path.Combine(app, "CATIAV5", "R28", "ELY_CATIAV5_R28.txt"));
            Assert.Equal(@"CATDLLPath=C:\cat\code\bin;" + Path.Combine(plugin, "117", "R28", "FBT", "intel_a") + @"\code\bin", v5Env[0]);
            Assert.Equal("LANG=C", v5Env[1]);

            // Creates the ID 195 plug-in folder for the version before the batch is written.
            Dir("plugin", "195", "R2019x");
            var v6Bat = Common.CreateStartCadBatch("195", @"C:\3DEX\win_b64", "R2019x", app, plugin, none);
            Assert.Equal(Common.GetStartCadBatchPath("195", app, "R2019x"), v6Bat);
            Assert.Contains(@"set CATIAV6_DIR=C:\3DEX\win_b64", File.ReadAllText(v6Bat));
        }

        [Fact]
        public void WritesEnvironmentBatches()
        {
            var app = Dir("app");
            var oemDll = FileAt("", "oem", "64", "eloem64.dll");

            // The third argument is extra text. EndsWith shows it comes last, with nothing after
            // it.
            Common.WriteCommonEnvironment(app, Path.Combine(_root, "oem"), "set LANG=C");
            var common = File.ReadAllText(Path.Combine(app, "common_environment.bat"));
            Assert.Contains("set ELY_SEC_OEM_LICENSE_FILE=" + oemDll, common);
            Assert.Contains("set PATH=" + Path.GetDirectoryName(oemDll) + ";%PATH%", common);
            Assert.EndsWith("set LANG=C", common);

            // Null before any user environment is written, then the exact text that was written.
            Assert.Null(Common.ReadUserEnvironment(app));
            Common.WriteUserEnvironment(app, "set ELY_USER=1");
            Assert.Equal("set ELY_USER=1", Common.ReadUserEnvironment(app));
        }

        [Fact]
        public void CreatesShortcutsWithNames()
        {
            // The expected names show that some inputs get a shortened product and CAD name while
            // others are written out in full.
            var specName = Common.CreateShortcutSpecName("DFM Studio 2020", "104", "Wildfire5");
            Assert.Equal("DFMS ProE Wildfire5 Connector", specName);
            Assert.Equal("ASFALIS for SOLIDWORKS 2020", Common.CreateShortcutSpecName("ASFALIS", "109", "2020"));
            Assert.Equal("Creo Elements/Direct 19.0", Common.CreateCadWithVersionDisplayName("112", "CM19.0"));
            // For ID 114 the expected folder names drop a trailing zero from the short forms
            // ("ug100" → "NX10", "ug80" → "NX8"), while a four-digit form keeps every digit.
            Assert.Equal("WF5", Common.ConvertElVersionToFwDirectoryName("104", "wildfire5"));
            Assert.Equal("R28", Common.ConvertElVersionToFwDirectoryName("117", "B28"));
            Assert.Equal("NX10", Common.ConvertElVersionToFwDirectoryName("114", "ug100"));
            Assert.Equal("NX8", Common.ConvertElVersionToFwDirectoryName("114", "ug80"));
            Assert.Equal("NX1872", Common.ConvertElVersionToFwDirectoryName("114", "ug1872"));

            var target = @"C:\Elysium\start_Creo_wildfire5.bat";
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // The desktop folder may be missing on a test host, so it is created here. The
            // shortcut lands outside the temp root, which is why the finally block deletes it by
            // name.
            Directory.CreateDirectory(desktop);
            try
            {
                var onDesktop = Common.CreateShortcutInDesktop(target, "-x", specName, true);
                Assert.Equal(Path.Combine(desktop, specName + ".lnk"), onDesktop);
                // The .lnk bytes are decoded as UTF-16 and searched for the target path.
                Assert.Contains(target, Encoding.Unicode.GetString(File.ReadAllBytes(onDesktop)));
            }
            finally
            {
                File.Delete(Path.Combine(desktop, specName + ".lnk"));
            }

            // a full sub folder path stands on its own, wherever the program menu is
            var inMenu = Common.CreateShortcutInProgramMenu(Path.Combine(_root, "Elysium"), target, "", specName, true);
            // A full folder path as the sub folder is expected to be used as it is, with the
            // shortcut named after the spec name.
            Assert.Equal(Path.Combine(_root, "Elysium", specName + ".lnk"), inMenu);
            Assert.True(File.Exists(inMenu));

            // Returns false instead of throwing when the folder for the shortcut does not exist.
            Assert.False(Common.CreateShortcut(target, "", Path.Combine(_root, "missing", "x.lnk")));
        }

        [Fact]
        public void AtsInstallerRules()
        {
            // With nothing seeded, installing is allowed (1) and no install_conf is found (0).
            Assert.Equal(1, ATS.IsAllowInstallation("EX7.0.0"));
            Assert.Equal(0, ATS.IsInstallConfExist());

            // One installed version whose Location holds install_conf.bat.
            Seed(@"SOFTWARE\Elysium\TransServer\Installations\EX6.1.0", "InstalledVersion", "EX6.1.0");
            Seed(@"SOFTWARE\Elysium\TransServer\Installations\EX6.1.0", "Location", Dir("ats"));
            FileAt("@echo off\nset INSTDIR=C:\\ATS\nset RESOURCE_OPTION=0\n", "ats", "install_conf.bat");

            // With EX6.1.0 installed, a later 6.x version is allowed (1) and EX7.0.0 is refused
            // (0).
            Assert.Equal(1, ATS.IsAllowInstallation("EX6.2.1"));
            Assert.Equal(0, ATS.IsAllowInstallation("EX7.0.0"));
            Assert.Equal(1, ATS.IsInstallConfExist());
            // Values are expected to be read from the batch's "set NAME=VALUE" lines.
            Assert.Equal(@"C:\ATS", ATS.GetInstallConfContent("INSTDIR"));
            Assert.Equal("1", ATS.GetInstallConfContent("RESOURCE_OPTION"));
            // The previous display version of EX7.0.1 is expected with two parts, "EX6.2".
            Assert.Equal("EX6.2", ATS.PreviousDisplayVersion("EX7.0.1"));

            // the newest install counts, whatever order the registry lists them in
            foreach (var version in new[] { "EX6.2.0", "EX7.0.0", "EX6.0.1" })
            {
                Seed(@"SOFTWARE\Elysium\TransServer\Installations\" + version, "InstalledVersion", version);
            }

            // Once EX7.0.0 is among the installed versions, EX7.0.1 is allowed again.
            Assert.Equal(1, ATS.IsAllowInstallation("EX7.0.1"));

            // Versions compare number by number: 12 beats 9 in the fourth place, although "12"
            // sorts before "9" as text, and 6.0.9 is older than 6.1 because 0 is less than 1 in
            // the second place.
            Assert.True(new ProductVersion("6.1.0.12").IsNewerThan(new ProductVersion("6.1.0.9")));
            Assert.False(new ProductVersion("6.0.9").IsNewerThan(new ProductVersion("6.1")));
        }

        [Fact]
        public void ChecksFileTypesByHeader()
        {
            // These ten bytes are written raw and are the whole .par file.
            var ole = new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1, 0x00, 0x00 };
            var text = FileAt("plain text file", "text.txt");
            var olePath = Path.Combine(_root, "part.par");
            File.WriteAllBytes(olePath, ole);

            Assert.True(SolidEdge.IsSolidEdgeFile(olePath));
            Assert.False(SolidEdge.IsSolidEdgeFile(text));
            // Each check must accept its own header and reject the same plain-text file. The third
            // check accepts either of two different text openings.
            Assert.True(Nx.IsNxFile(FileAt("\u0001\rUGII part", "part.prt")));
            Assert.False(Nx.IsNxFile(text));
            Assert.True(V6.Is3DEXFile(FileAt("#3DEX model", "a.3dxml")));
            Assert.True(V6.Is3DEXFile(FileAt("[Model]", "b.3dxml")));
            Assert.False(V6.Is3DEXFile(text));
        }

        [Fact]
        public void CadNotInstalledGivesNoPathAndNoBatch()
        {
            // Nothing is seeded in this fact, so every ID with version "1880" is expected to give
            // null or empty.
            foreach (var cadId in new[] { "103", "104", "109", "112", "114", "117", "195" })
            {
                Assert.True(string.IsNullOrEmpty(Common.GetCadInstalledPath(cadId, "1880")), cadId);
            }

            Assert.Null(AdcHelper.GetInstallation());

            var app = Dir("app");
            // Each of these IDs gets null when the plug-in folder is empty and nothing is
            // installed.
            foreach (var cadId in new[] { "104", "114", "117", "195" })
            {
                Assert.Null(Common.CreateStartCadBatch(cadId, @"C:\CAD\code\bin", "ug1880", app, Dir("plugin"),
                    new Dictionary<string, string>()));
            }

            // Also shows that no partial batch file is left behind in app.
            Assert.Empty(Directory.GetFiles(app, "*.bat"));
        }
    }
}
