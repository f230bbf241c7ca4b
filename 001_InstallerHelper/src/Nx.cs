/*
 * Prepares NX launching: it writes <version>_custom.dat, which points at the plugin folder for
 * that version, and a start_<version>.bat that sets the UGII variables and starts ugraf.exe. It
 * finds NX installs in two registry layouts and recognises NX part files by their leading bytes.
 * Versions given as "ugNNN" are converted with Common.ConvertElVersionToFwDirectoryName in each
 * method. That keeps the custom.dat, the start batch and its path under the same name.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace InstallerHelper
{
    public static class Nx
    {
        /// <summary>
        /// Used both as the plugin subfolder name and as the id for version conversion.
        /// </summary>
        internal const string CadId = "114";

        public const string KeyOriginalCustomDatPath = "OriginalCustomDatPath";

        /// <summary>
        /// Example: "ug110" becomes "NX11", and the source is &lt;installDir&gt;\114\NX11. The
        /// output &lt;pluginFolder&gt;\NX11_custom.dat gets the original file's text plus a
        /// newline, or starts empty. The source path is then added with no trailing newline. If the
        /// source folder is missing, it returns false and writes nothing.
        /// </summary>
        public static bool CreateCustomDatForNx(String pluginFolder, string installDir, string version,
            string originalCustomDatPath)
        {
            if (version.StartsWith("ug"))
            {
                version = Common.ConvertElVersionToFwDirectoryName(CadId, version);
            }

            var sourceNxFolder = Path.Combine(installDir, CadId, version);
            if (!Directory.Exists(sourceNxFolder))
            {
                return false;
            }

            var customDatPath = Path.Combine(pluginFolder, $"{version}_custom.dat");
            if (File.Exists(originalCustomDatPath))
            {
                File.WriteAllText(customDatPath, File.ReadAllText(originalCustomDatPath) + Environment.NewLine);
            }
            else
            {
                File.WriteAllText(customDatPath, "");
            }


            File.AppendAllText(customDatPath, sourceNxFolder);

            return true;
        }

        /// <summary>
        /// This overload writes the custom.dat into the shared plugin folder from
        /// Common.GetPluginFolderPath.
        /// </summary>
        public static bool CreateCustomDatForNx(string installDir, string version, string originalCustomDatPath)
        {
            return CreateCustomDatForNx(Common.GetPluginFolderPath(), installDir, version, originalCustomDatPath);
        }

        /// <summary>
        /// Create NX start batch.
        /// </summary>
        public static string CreateStartNxBat(string pluginFolder, string cadInstallDir, string version)
        {
            // elVersion stays 0 when the version lacks the "ug" prefix, so a converted name like
            // "NX11" picks ugii. "ug110" gives 110 and nxbin, while "ug100" gives 100 and ugii.
            long elVersion = 0;
            if (version.StartsWith("ug"))
            {
                elVersion = long.Parse(version.Substring(2));
                version = Common.ConvertElVersionToFwDirectoryName(CadId, version);
            }

            var startBatPath = StartNxBatchPath(pluginFolder, version);

            // Before NX11, ugraf.exe is under ugii folder.
            var ugiiOrNxbin = elVersion < 110 ? "ugii" : "nxbin";
            // %~dp0 makes the batch load common_environment.bat and the custom.dat from its own
            // folder, so all three must sit together. The batch stops with a message if ugraf.exe
            // is missing. It passes %1 as -retrieve only when that file exists. Doubled quotes in
            // the verbatim string produce single quote characters.
            var nxStartBatContent =
                $@"@echo off
call ""%~dp0common_environment.bat""

set UGII_BASE_DIR={cadInstallDir}
set UGII_ROOT_DIR=%UGII_BASE_DIR%\ugii\
set UGII_CUSTOM_DIRECTORY_FILE=%~dp0{version}_custom.dat

set PATH=%UGII_BASE_DIR%\{ugiiOrNxbin};%PATH%
set UGRAF_PATH=%UGII_BASE_DIR%\{ugiiOrNxbin}\ugraf.exe

if not exist ""%UGRAF_PATH%"" (
  echo ""%UGRAF_PATH%"" does not exist
  echo Please create shortcut with valid CAD installation path
  pause
  goto :eof
)

if exist ""%1"" (
  start """" ""%UGRAF_PATH%"" -nx -retrieve:""%1""
) else (
  start """" ""%UGRAF_PATH%"" -nx
)

@echo on
";

            // Encoding.Default is given explicitly rather than the UTF-8 that WriteAllText uses
            // when no encoding is passed.
            File.WriteAllText(startBatPath, nxStartBatContent, System.Text.Encoding.Default);

            return startBatPath;
        }

        /// <summary>
        /// The same conversion is used here, so "ug85" gives start_NX85.bat, matching the name
        /// CreateStartNxBat writes.
        /// </summary>
        public static string StartNxBatchPath(string pluginFolder, string version)
        {
            if (version.StartsWith("ug"))
            {
                version = Common.ConvertElVersionToFwDirectoryName(CadId, version);
            }

            return Path.Combine(pluginFolder, $"start_{version}.bat");
        }

        public static string GetNxInstallDir(string version)
        {
            try
            {
                // The version is parsed with the invariant culture. Above 30, e.g. "1880", the
                // path to ugraf.exe is read from the value "Unigraphics V1880". Otherwise the
                // version subkey under the NX key is read. A non-numeric version throws, and the
                // catch returns null.
                if (double.Parse(version, CultureInfo.InvariantCulture) > 30)
                {
                    // "Installed Applications" 格式 , 例如 64-bit NX 1880 installation:
                    // 執行檔路徑: c:\Program Files (x86)\Siemens\NX1880\NXBIN\ugraf.exe
                    using (var installedKey =
                        Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Unigraphics Solutions\Installed Applications"))
                    {
                        if (installedKey == null)
                        {
                            return null;
                        }

                        var uiVersion = string.Format("Unigraphics V{0}", version);
                        var startExe = installedKey.GetValue(uiVersion, null) as string;
                        if (!string.IsNullOrEmpty(startExe))
                        {
                            var index = startExe.ToLower().LastIndexOf(@"\nxbin\ugraf.exe");
                            if (index < 0)
                            {
                                return null;
                            }

                            startExe = startExe.Substring(0, index);
                        }

                        return startExe;
                    }
                }

                // 舊的格式，例如 32-bit NX 80 installation:
                using (var NxKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Unigraphics Solutions\NX"))
                {
                    if (NxKey == null)
                    {
                        return null;
                    }

                    using (var versionKey = NxKey.OpenSubKey(version))
                    {
                        if (versionKey == null)
                        {
                            return null;
                        }

                        var installedDir = versionKey.GetValue("UGII_BASE_DIR", null) as string;
                        if (!string.IsNullOrEmpty(installedDir))
                        {
                            installedDir = installedDir.TrimEnd('\\');
                        }

                        return installedDir;
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
        }

        /// <summary>
        /// True when the file starts with any of the three byte sequences. A missing or unreadable
        /// file throws from File.OpenRead, and nothing here catches it.
        /// </summary>
        public static bool IsNxFile(string filePath)
        {
            foreach (var fileHeaderPattern in new[]
            {
                new byte[] { 0xd0, 0xcf, 0x11, 0xe0, 0xa1, 0xb1, 0x1a, 0xe1, 0x00 },
                new byte[] { 0x01, 0x0d, 0x55, 0x47, 0x49, 0x49 },
                new byte[] { 0x53, 0x50, 0x4c, 0x4d, 0x53, 0x53, 0x54, 0x52 }
            })
            {
                if (HasFileHeader(filePath, fileHeaderPattern))
                {
                    return true;
                }
            }

            return false;
        }

        static bool HasFileHeader(string filePath, IList<byte> fileHeaderPattern)
        {
            int i;
            using (var fs = File.OpenRead(filePath))
            {
                var header = new byte[fileHeaderPattern.Count];
                // The count returned by Read is not used, so buffer bytes it did not fill stay
                // zero and are compared as they are.
                fs.Read(header, 0, header.Length);

                for (i = 0; i < header.Length; i++)
                {
                    if (header[i] != fileHeaderPattern[i])
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }
}
