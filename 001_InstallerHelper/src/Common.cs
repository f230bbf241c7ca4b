/*
 * Holds shared installer helpers: the plugin folder under the all-users application data, the
 * conversion of version names per CAD, and the writing and reading of the common and user
 * environment batch files. It also creates Windows shortcuts through the Windows Script Host COM
 * object. CADs are named by numeric string ids, and most methods branch on them and send the work
 * to the per-CAD classes to find installs, build start batches and work out their paths. Ids that
 * are not handled give null, an empty list or the input unchanged, depending on the method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace InstallerHelper
{
    public static class Common
    {
        /// <summary>
        /// The folder is created on first use, so callers can write into the returned path at once.
        /// </summary>
        public static string GetPluginFolderPath()
        {
            var pluginFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                @"Elysium\Universal CAD Plugin");
            if (!Directory.Exists(pluginFolder))
            {
                Directory.CreateDirectory(pluginFolder);
            }

            return pluginFolder;
        }

        /// <summary>
        /// Traced examples: id 104 with "wildfire5" gives "WF5", and "creo3" gives "Creo3". Only
        /// the one character after "creo" is kept. Id 117 replaces every "B", so "B28" gives "R28".
        /// Id 114 replaces "ug" with "NX". "NX100" becomes "NX10". Below 1847 the trailing zeros
        /// are trimmed, so "ug85" gives "NX85", "ug110" gives "NX11" and "ug1847" stays "NX1847". A
        /// non-numeric tail after "ug" makes long.Parse throw. Other ids return the version
        /// unchanged.
        /// </summary>
        public static string ConvertElVersionToFwDirectoryName(string cadId, string elVersion)
        {
            if (cadId == "104")
            {
                if (elVersion.StartsWith("wildfire"))
                {
                    return "WF" + elVersion.Substring(8, elVersion.Length - 8);
                }

                if (elVersion.StartsWith("creo"))
                {
                    return "Creo" + elVersion.Substring(4, 1);
                }
            }

            if (cadId == "117")
            {
                return elVersion.Replace("B", "R");
            }

            if (cadId == "114")
            {
                elVersion = elVersion.Replace("ug", "NX");
                if (elVersion == "NX100")
                {
                    elVersion = "NX10";
                }
                else if (long.Parse(elVersion.Substring(2)) < 1847)
                {
                    elVersion = elVersion.TrimEnd('0');
                }
            }

            return elVersion;
        }

        /// <summary>
        /// Builds two batch "set" lines, each ending in a newline, for the OEM library under
        /// &lt;hint&gt;\64 or &lt;hint&gt;\32. An extensionless file named eloem64/eloem32 is
        /// preferred. Otherwise the .dll is used if it exists, and if neither exists the
        /// extensionless path is still written. An empty or null hint gives "".
        /// </summary>
        public static string CreateOemLicenseEnvironmentVariable(string oemLicenseDllHintPath)
        {
            var result = "";
            // 有些 CAD，比如 V6 的 ellicense.dll 是直接 load eloem.dll: LoadLibrary("eloem.dll")
            // eloem.dll 需要把 PATH 包含當前路徑，不然 eloem.dll 可能會 loading fail
            // 先把 dll 的路徑存起來, 檔名必須要以 eloem32/eloem64 為前綴
            if (!string.IsNullOrEmpty(oemLicenseDllHintPath))
            {
                // This follows the bitness of the operating system, not of the running process.
                var postfix = Environment.Is64BitOperatingSystem ? "64" : "32";
                var libFolder = Path.Combine(oemLicenseDllHintPath, postfix);
                var libPath = Path.Combine(libFolder, $"eloem{postfix}");
                var libDllPath = $"{libPath}.dll";
                if (!File.Exists(libPath) && File.Exists(libDllPath))
                {
                    libPath = libDllPath;
                }

                result += $"set ELY_SEC_OEM_LICENSE_FILE={libPath}";
                result += Environment.NewLine;

                // also add oem license folder to PATH
                result += $"set PATH={libFolder};%PATH%";
                result += Environment.NewLine;
            }

            return result;
        }

        /// <summary>
        /// Write environments related to license server.
        /// </summary>
        public static void WriteCommonEnvironment(string pluginFolder, string oemLicenseDllPath,
            string additionalContent)
        {
            // The file is overwritten on every call.
            File.WriteAllText(Path.Combine(pluginFolder, "common_environment.bat"),
                CreateCommonEnvironmentContent(oemLicenseDllPath, additionalContent));
        }

        /// <summary>
        /// When the OEM part is present it already ends in a newline, so the join leaves a blank
        /// line before additionalContent. When it is empty, the file starts with an empty line.
        /// </summary>
        private static string CreateCommonEnvironmentContent(string oemLicenseDllPath, string additionalContent)
        {
            var oemLicenseEnvLine = CreateOemLicenseEnvironmentVariable(oemLicenseDllPath);

            var lines = new[] { oemLicenseEnvLine, additionalContent };

            return string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// WriteUserEnvironment and ReadUserEnvironment share this name, so both touch the same
        /// file.
        /// </summary>
        public static string UserEnvironmentBatFileName = "user_environment.bat";

        public static void WriteUserEnvironment(string pluginFolder, string environmentVariables)
        {
            File.WriteAllText(Path.Combine(pluginFolder, UserEnvironmentBatFileName), environmentVariables);
        }

        /// <summary>
        /// Returns null, not "", when the file is absent, so callers can tell "never written" from
        /// "written empty".
        /// </summary>
        public static string ReadUserEnvironment(string pluginFolder)
        {
            var environmentPath = Path.Combine(pluginFolder, UserEnvironmentBatFileName);
            if (File.Exists(environmentPath))
            {
                return File.ReadAllText(environmentPath);
            }

            return null;
        }

        /// <summary>
        /// By default, create shortcut on "C:\Users\Public\Desktop"
        /// </summary>
        public static string CreateShortcutInDesktop(string targetPath, string arguments, string specName,
            bool currentUser)
        {
            // currentUser picks the user's own desktop; otherwise the all-users desktop is used.
            // Returns the .lnk path, or null if CreateShortcut failed.
            var shortcutPath = Path.Combine(
                Environment.GetFolderPath(currentUser ? Environment.SpecialFolder.DesktopDirectory : Environment.SpecialFolder
                    .CommonDesktopDirectory),
                $"{specName}.lnk");

            if (CreateShortcut(targetPath, arguments, shortcutPath))
            {
                return shortcutPath;
            }

            return null;
        }

        /// <summary>
        /// By default, create shortcut on "C:\ProgramData\Microsoft\Windows\Start Menu\Programs\Elysium"
        /// </summary>
        public static string CreateShortcutInProgramMenu(string subDirectory, string targetPath, string arguments,
            string specName,
            bool currentUser)
        {
            // The Start Menu subfolder is created first, because saving the shortcut needs its
            // folder to exist.
            var subBasePath = Path.Combine(
                Environment.GetFolderPath(currentUser
                    ? Environment.SpecialFolder.Programs
                    : Environment.SpecialFolder.CommonPrograms),
                subDirectory);

            Directory.CreateDirectory(subBasePath);
            var shortcutPath = Path.Combine(subBasePath, specName + ".lnk");
            if (CreateShortcut(targetPath, arguments, shortcutPath))
            {
                return shortcutPath;
            }

            return null;
        }

        /// <summary>
        /// Opens or creates the .lnk at shortcutPath through WSH, then sets the target and
        /// arguments, and Save writes it, replacing any existing shortcut. Any exception is printed
        /// to the console and turned into false.
        /// </summary>
        public static bool CreateShortcut(string targetPath, string arguments, string shortcutPath)
        {
            IWshRuntimeLibrary.IWshShell wsh = null;
            IWshRuntimeLibrary.IWshShortcut shortcut = null;
            try
            {
                wsh = new IWshRuntimeLibrary.WshShell();
                shortcut = (IWshRuntimeLibrary.IWshShortcut)wsh.CreateShortcut(shortcutPath);
                // The location of the shortcut
                shortcut.TargetPath = targetPath;
                // Add the argument
                shortcut.Arguments = arguments;
                shortcut.Save();

                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                return false;
            }
            finally
            {
                // The COM wrappers are released in finally on both success and failure, so the WSH
                // objects are not held until garbage collection.
                if (shortcut != null && Marshal.IsComObject(shortcut))
                {
                    Marshal.FinalReleaseComObject(shortcut);
                }

                if (wsh != null && Marshal.IsComObject(wsh))
                {
                    Marshal.FinalReleaseComObject(wsh);
                }
            }
        }

        /// <summary>
        /// Lists the keys that CreateStartCadBatch reads from configurationParameterDictionary:
        /// OriginalEnvFilePath for ids 117 and 195, and the NX custom.dat key for 114. Other ids
        /// give an empty list.
        /// </summary>
        public static List<string> GetCadConfigurationKeyList(string cadId)
        {
            var keyList = new List<string>();
            if (cadId == "117")
            {
                keyList.Add("OriginalEnvFilePath");
            }
            else if (cadId == "114")
            {
                keyList.Add(Nx.KeyOriginalCustomDatPath);
            }
            else if (cadId == "195")
            {
                keyList.Add("OriginalEnvFilePath");
            }

            return keyList;
        }

        /// <summary>
        /// Create CAD start batch.
        /// Return start batch's path.
        /// </summary>
        public static string GetStartCadBatchPath(string cadId, string applicationDataPath, string version)
        {
            // Only works out where the start batch for the id is or would be; nothing is written.
            // Ids that are not handled give null.
            switch (cadId)
            {
                case "104":
                    return ProE.StartCreoBatPath(applicationDataPath, version);
                case "109":
                    return Solidworks.StartSolidworksBatchPath(applicationDataPath, version);
                case "114":
                    return Nx.StartNxBatchPath(applicationDataPath, version);
                case "117":
                    return V5.StartV5BatPath(applicationDataPath, version);
                case "195":
                    return V6.StartV6BatPath(applicationDataPath, version);
            }

            return null;
        }

        /// <summary>
        /// Create CAD start batch.
        /// Return start batch's path.
        /// </summary>
        public static string CreateStartCadBatch(string cadId, string cadInstallPath, string version,
            string applicationDataPath, string pluginDirPath,
            Dictionary<string, string> configurationParameterDictionary)
        {
            // Each branch prepares the per-CAD files under applicationDataPath and then writes the
            // start batch. It returns null for ids that are not handled or when a step before it
            // fails: protk.dat not created, NX custom.dat not created, or the V5/V6 plugin folder
            // missing.
            if (cadId == "104")
            {
                var creoFolder = Path.Combine(applicationDataPath, "Creo", version);
                if (!Directory.Exists(creoFolder))
                {
                    Directory.CreateDirectory(creoFolder);
                }

                if (ProE.CreateProtkDat(pluginDirPath, version, creoFolder))
                {
                    return ProE.CreateStartCreoBat(applicationDataPath, cadInstallPath, version);
                }
            }
            else if (cadId == "109")
            {
                return Solidworks.CreateStartBat(applicationDataPath, cadInstallPath, version);
            }
            else if (cadId == "114")
            {
                // If the key is absent, TryGetValue leaves the path null. Note that the order of
                // arguments passes applicationDataPath as Nx's output folder and pluginDirPath as
                // its installDir.
                configurationParameterDictionary.TryGetValue(Nx.KeyOriginalCustomDatPath,
                    out var originalCustomDatPath);
                if (Nx.CreateCustomDatForNx(applicationDataPath, pluginDirPath, version, originalCustomDatPath))
                {
                    return Nx.CreateStartNxBat(applicationDataPath, cadInstallPath, version);
                }
            }
            else if (cadId == "117")
            {
                // The R form is used for the folder, the env text name and the start batch, e.g.
                // "B28" becomes "R28".
                version = version.Replace("B", "R");
                var elyFolderPath = Path.Combine(applicationDataPath, "CATIAV5", version);
                if (!Directory.Exists(elyFolderPath))
                {
                    Directory.CreateDirectory(elyFolderPath);
                }

                var envTextFileName = $"ELY_CATIAV5_{version}.txt";
                var pluginFolderPath = Path.Combine(pluginDirPath, cadId, version, "FBT");
                if (Directory.Exists(pluginFolderPath))
                {
                    configurationParameterDictionary.TryGetValue("OriginalEnvFilePath",
                        out var originalEnvFilePath);

                    // Goes up two folder levels from cadInstallPath, e.g. X\intel_a\code\bin gives
                    // X\intel_a. The name of that folder picks the plugin subfolder: "intel_a"
                    // when it matches ignoring case, otherwise "win_b64".
                    var instRootPath = Path.GetFullPath(Path.Combine(cadInstallPath, @"..\\.."));
                    var instSubdir = Path.GetFileName(instRootPath)
                        .Equals("intel_a", StringComparison.InvariantCultureIgnoreCase)
                        ? "intel_a"
                        : "win_b64";

                    V5.CreateOrMergeEnvTextForV5(Path.Combine(pluginFolderPath, instSubdir), instRootPath,
                        elyFolderPath, envTextFileName,
                        originalEnvFilePath);

                    return V5.CreateStartV5Bat(applicationDataPath, instRootPath, version);
                }
            }
            else if (cadId == "195")
            {
                // Unlike V5, the plugin folder has no FBT or platform level, and cadInstallPath is
                // passed on as given.
                var v6Folder = Path.Combine(applicationDataPath, "3DEX", version);
                if (!Directory.Exists(v6Folder))
                {
                    Directory.CreateDirectory(v6Folder);
                }

                var envTextFileName = $"ELY_3DEX_ASL_{version}.txt";
                var pluginFolderPath = Path.Combine(pluginDirPath, cadId, version);
                if (Directory.Exists(pluginFolderPath))
                {
                    configurationParameterDictionary.TryGetValue("OriginalEnvFilePath",
                        out var originalEnvFilePath);

                    V6.CreateOrMergeEnvTextForV6(pluginFolderPath, cadInstallPath, v6Folder,
                        envTextFileName,
                        originalEnvFilePath);

                    return V6.CreateStartV6Bat(applicationDataPath, cadInstallPath, v6Folder, version);
                }
            }

            return null;
        }

        /// <summary>
        /// Example: "DFM Studio", id 104 and "Wildfire 5" give "Pro/E Wildfire 5". The slash is
        /// removed because it is not allowed in Windows file names and this name becomes the .lnk
        /// file name. The result is "DFMS ProE Wildfire 5 Connector". Products with other prefixes
        /// get "&lt;product&gt; for &lt;name&gt;".
        /// </summary>
        public static string CreateShortcutSpecName(string shortProductName, string cadId, string versionDisplayName)
        {
            var cadWithVersionDisplayName = CreateCadWithVersionDisplayName(cadId, versionDisplayName);
            var fullName = cadWithVersionDisplayName.Replace("/", "");

            if (shortProductName.StartsWith("DFM Studio"))
            {
                return $"DFMS {fullName} Connector";
            }
            else if (shortProductName.StartsWith("Creo To VPS"))
            {
                return $"{fullName} to VPS Converter";
            }
            else if (shortProductName.StartsWith("COLMINA"))
            {
                return $"Translator for {fullName}";
            }

            return $"{shortProductName} for {fullName}";
        }

        /// <summary>
        /// The 3xx ids are the Drawing variants of 104, 109, 114, 117 and 142. Several ids ignore
        /// the version entirely, and 121/167 and 175/185 share labels. Unknown ids return
        /// versionDisplayName unchanged.
        /// </summary>
        public static string CreateCadWithVersionDisplayName(string cadId, string versionDisplayName)
        {
            if (cadId == "102")
            {
                return "ACIS";
            }
            else if (cadId == "104")
            {
                // Versions starting with "w" in any case, such as "Wildfire 5", are labelled
                // Pro/E; all others are labelled Creo.
                if (versionDisplayName.ToLower().StartsWith("w"))
                {
                    return $"Pro/E {versionDisplayName}";
                }

                return $"Creo {versionDisplayName}";
            }
            else if (cadId == "304")
            {
                return $"Creo {versionDisplayName} Drawing";
            }
            else if (cadId == "105")
            {
                return $"Parasolid";
            }
            else if (cadId == "106")
            {
                return $"CATIA V4";
            }
            else if (cadId == "109")
            {
                return $"SOLIDWORKS {versionDisplayName}";
            }
            else if (cadId == "309")
            {
                return $"SOLIDWORKS {versionDisplayName} Drawing";
            }
            else if (cadId == "112")
            {
                // Every "CM" is removed from the version text before it is appended.
                return "Creo Elements/Direct " + versionDisplayName.Replace("CM", "");
            }
            else if (cadId == "114")
            {
                return versionDisplayName;
            }
            else if (cadId == "314")
            {
                return versionDisplayName + " Drawing";
            }
            else if (cadId == "117")
            {
                return $"CATIAV5 {versionDisplayName}";
            }
            else if (cadId == "317")
            {
                return $"CATIAV5 {versionDisplayName} Drawing";
            }
            else if (cadId == "121")
            {
                return "CADmeister SA";
            }
            else if (cadId == "130")
            {
                return "XVL";
            }
            else if (cadId == "141")
            {
                return $"MDT {versionDisplayName}";
            }
            else if (cadId == "142")
            {
                return $"Inventor {versionDisplayName}";
            }
            else if (cadId == "342")
            {
                return $"Inventor {versionDisplayName} Drawing";
            }
            else if (cadId == "145")
            {
                return $"XCAD {versionDisplayName}";
            }
            else if (cadId == "149")
            {
                return "iCAD";
            }
            else if (cadId == "151")
            {
                return "Nastran";
            }
            else if (cadId == "154")
            {
                return "Point Cloud";
            }
            else if (cadId == "161")
            {
                return "QIF";
            }
            else if (cadId == "163")
            {
                return "3DXML";
            }
            else if (cadId == "164")
            {
                return $"Solid Edge {versionDisplayName}";
            }
            else if (cadId == "167")
            {
                return "CADmeister SA";
            }
            else if (cadId == "169")
            {
                return "XPDMXML";
            }
            else if (cadId == "170")
            {
                return "CATIA V5 SA";
            }
            else if (cadId == "171")
            {
                return "Creo Parametric SA";
            }
            else if (cadId == "172")
            {
                return "NX SA";
            }
            else if (cadId == "175")
            {
                return "STEP BOM";
            }
            else if (cadId == "176")
            {
                return "3D PDF";
            }
            else if (cadId == "180")
            {
                return "OBJ";
            }
            else if (cadId == "181")
            {
                return "STL";
            }
            else if (cadId == "182")
            {
                return "VRML";
            }
            else if (cadId == "184")
            {
                return "JT";
            }
            else if (cadId == "185")
            {
                return "STEP BOM";
            }
            else if (cadId == "189")
            {
                return "Creo View";
            }
            else if (cadId == "194")
            {
                return "PLM XML";
            }
            else if (cadId == "195")
            {
                return $"3DEXPERIENCE {versionDisplayName}";
            }
            else if (cadId == "198")
            {
                return "STEP";
            }
            else if (cadId == "199")
            {
                return "IGES";
            }

            return versionDisplayName;
        }

        /// <summary>
        /// Part and drawing ids share one lookup, and 145 uses the V5 lookup. Ids that are not
        /// handled give null.
        /// </summary>
        public static string GetCadInstalledPath(string cadId, string version)
        {
            if (cadId == "103")
            {
                return Ideas.GetInstallDir(version);
            }

            if (cadId == "104" ||
                cadId == "304")
            {
                // Falls back to the second lookup when the first gives null or empty.
                var path = ProE.GetProe1BatPath(version);
                if (string.IsNullOrEmpty(path))
                {
                    path = ProE.GetParametric1BatPath(version);
                }

                return path;
            }

            if (cadId == "109" ||
                cadId == "309")
            {
                return Solidworks.GetSolidworksInstallDir(version);
            }

            if (cadId == "112")
            {
                return CreoElementsDirect.GetInstallDir(version);
            }

            if (cadId == "114" ||
                cadId == "314")
            {
                return Nx.GetNxInstallDir(version);
            }

            if (cadId == "117" ||
                cadId == "145" ||
                cadId == "317")
            {
                // A 32-bit operating system uses the 32-bit V5 lookup; all others use the 64-bit
                // one.
                if (!Environment.Is64BitOperatingSystem)
                {
                    return V5.GetV5InstallDir32(version);
                }

                return V5.GetV5InstallDir64(version);
            }

            if (cadId == "179" ||
                cadId == "195")
            {
                return V6.GetV6InstallDir64(version);
            }

            return null;
        }
    }
}
