/*
 * Locates installations through HKEY_LOCAL_MACHINE and prepares the files the plug-in needs to
 * start inside them. GetProeInstallDir and GetCreoInstallDir read an InstallDir registry value.
 * The Get...BatPath methods turn that value into a launcher under bin that exists on disk, and
 * return an empty string on any miss. CreateProtkDat writes a protk.dat that points into
 * installDir\104\<converted version>. CreateStartCreoBat writes a start_Creo_<version>.bat that
 * sets variables, changes into Creo\<version> next to itself and runs the given launcher. Every
 * member is static and none shares state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Win32;

namespace InstallerHelper
{
    public class ProE
    {
        /// <summary>
        /// Folder name under the install directory where CreateProtkDat looks for the versioned
        /// plug-in build.
        /// </summary>
        public const string CadId = "104";

        /// <summary>
        /// Builds the path without touching disk; CreateStartCreoBat writes to exactly this path,
        /// so both stay in step. Example: plugin folder C:\P and version creo30 give
        /// C:\P\start_Creo_creo30.bat.
        /// </summary>
        public static string StartCreoBatPath(string pluginFolder, string version)
        {
            return Path.Combine(pluginFolder, "start_Creo_" + version + ".bat");
        }

        public static string CreateStartCreoBat(string pluginFolder, string cadInstallDir, string version)
        {
            // Only the exact string creo30 adds this variable; for every other version that line
            // of the batch is empty.
            var topMostDialog = version == "creo30" ? "set ELY_FORCE_CUSTOM_DIALOG_TOPMOST=1" : "";

            var path = StartCreoBatPath(pluginFolder, version);
            // Goes two directory levels up from the launcher path. Example:
            // C:\App\bin\parametric.bat gives C:\App\bin, then C:\App, which becomes
            // PROE_INSTALL_DIR.
            var proeinstalldir = Path.GetDirectoryName(Path.GetDirectoryName(cadInstallDir));

            // %~dp0 expands to the batch file's own folder with a trailing backslash, so
            // common_environment.bat and Creo\<version> are resolved next to the batch rather than
            // in the caller's current directory. %* passes on every argument the batch receives.
            // If the launcher is missing when the batch runs, it prints a message, pauses and
            // exits without starting anything.
            var text = @"@echo off
call ""%~dp0common_environment.bat""

" + topMostDialog + @"

cd /d ""%~dp0Creo\" + version + @"""

set PROE_INSTALL_DIR=" + proeinstalldir + @"

set FBT_PRO_BATCH_MODE=1

if not exist """ + cadInstallDir + @""" (
  echo """ + cadInstallDir + @""" does not exist
  echo Please create shortcut with valid CAD installation path
  pause
  goto :eof
)

""" + cadInstallDir + @""" %*

@echo on
";

            // Overwrites any earlier batch at this path.
            File.WriteAllText(path, text, Encoding.Default);

            return path;
        }

        public static bool CreateProtkDat(string installDir, string version, string protkDatDir)
        {
            var protkDatPath = Path.Combine(protkDatDir, "protk.dat");
            var txt = new StringBuilder();
            // The NAME line is added before the folder check, but nothing is written when that
            // check fails.
            txt.AppendLine("NAME PROE_FEAT_CAPTURER");

            var elversion = Common.ConvertElVersionToFwDirectoryName(CadId, version);

            // Example: installDir C:\E and converted version V give C:\E\104\V. If that folder
            // does not exist the method returns false and leaves any existing protk.dat untouched.
            var elinstalldir = Path.Combine(installDir, CadId, elversion);

            if (!Directory.Exists(elinstalldir))
            {
                return false;
            }

            // These entries hold absolute paths, so they do not depend on where protk.dat itself
            // is placed.
            txt.AppendLine("EXEC_FILE " + Path.Combine(elinstalldir, "dll", "PDMProe.dll"));
            txt.AppendLine("TEXT_DIR " + Path.Combine(elinstalldir, "text_fbt"));
            txt.AppendLine("REVISION Wildfire");
            txt.AppendLine("STARTUP dll");
            txt.AppendLine("END");

            // Overwrites protk.dat in protkDatDir. The directory must already exist; otherwise
            // File.WriteAllText throws and the exception reaches the caller.
            File.WriteAllText(protkDatPath, txt.ToString());

            return true;
        }

        public static bool CreateProtkDatForProE(string installDir, string version)
        {
            // PrepareProePluginFolder runs first, so the folder is created even when
            // CreateProtkDat then returns false.
            return CreateProtkDat(installDir, version, PrepareProePluginFolder(version));
        }

        public static string GetProeInstallDir(string version)
        {
            // version is inserted directly into the key path, so it must be the exact subkey name.
            var regPath = string.Format(@"SOFTWARE\PTC\Pro/ENGINEER\{0}", version);

            try
            {
                using (var regKey = Registry.LocalMachine.OpenSubKey(regPath))
                {
                    if (regKey != null)
                    {
                        // Takes the last subkey in case-insensitive ordinal order. That order is
                        // textual: M090 sorts before M100, but 9 sorts after 10.
                        var subRegKey = regKey.GetSubKeyNames().OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList().LastOrDefault();
                        if (subRegKey != null)
                        {
                            // Registry.GetValue returns the supplied empty default when InstallDir
                            // is absent. A non-string value makes the cast throw, and the catch
                            // turns that into an empty result.
                            return (string)Registry.GetValue(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}", regPath, subRegKey), "InstallDir", "");
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            // The empty string covers a missing key, a key without subkeys and any exception.
            return "";
        }

        public static string GetProe1BatPath(string version)
        {
            var installDir = GetProeInstallDir(version);

            if (!string.IsNullOrEmpty(installDir))
            {
                var batPath = Path.Combine(installDir, "bin", "proe1.bat");
                // The launcher is returned only if bin\proe1.bat exists under the registry install
                // folder; otherwise the result is an empty string.
                if (File.Exists(batPath))
                {
                    return batPath;
                }
            }

            return "";
        }

        public static string GetCreoInstallDir(string version)
        {
            // Both the native view and the Wow6432Node view are searched; the second holds 32-bit
            // registrations on 64-bit Windows.
            var regPaths = new List<string>();
            regPaths.Add(@"SOFTWARE\PTC\PTC Creo Parametric");
            regPaths.Add(@"SOFTWARE\Wow6432Node\PTC\PTC Creo Parametric");

            try
            {
                // version must parse as an invariant-culture number such as 4.0. Anything else,
                // for example creo30, throws FormatException, and the method returns an empty
                // string through the catch.
                if (double.Parse(version, CultureInfo.InvariantCulture) < 4.5)
                {
                    // Versions below 4.5 also check the older key names, and under each key they
                    // expect a subkey named after the version.
                    regPaths.Add(@"SOFTWARE\PTC\Creo Parametric");
                    regPaths.Add(@"SOFTWARE\Wow6432Node\PTC\Creo Parametric");

                    // The first registry path whose version key has any subkey decides the result,
                    // even when its InstallDir is empty; later paths are not tried.
                    foreach (var regPath in regPaths)
                    {
                        var regPath2 = string.Format(@"{0}\{1}", regPath, version);

                        using (var regKey = Registry.LocalMachine.OpenSubKey(regPath2))
                        {
                            if (regKey != null)
                            {
                                var mRegPath = regKey.GetSubKeyNames().OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToList().LastOrDefault();

                                if (mRegPath != null)
                                {
                                    return (string)Registry.GetValue(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}", regPath2, mRegPath), "InstallDir", "");
                                }
                            }
                        }
                    }
                }
                else
                {
                    // From 4.5 on, the version is matched against the first two dot-separated
                    // parts of each subkey name instead of a fixed subkey.
                    var result = "";

                    foreach (var regPath in regPaths)
                    {
                        using (var regKey = Registry.LocalMachine.OpenSubKey(regPath))
                        {
                            if (regKey != null)
                            {
                                // Add-Hack for Creo 4.0 Release 2
                                var versionSubId = "";                
                                foreach (var subKeyName in regKey.GetSubKeyNames())
                                {
                                    var splitted = subKeyName.Split('.');                                    
                                    if (splitted.Count() >= 2 &&
                                        string.Format("{0}.{1}", splitted[0], splitted[1]) == version)
                                    {
                                        // When several subkeys match, the last one in enumeration
                                        // order is kept.
                                        versionSubId = subKeyName;
                                    }
                                }

                                if (!string.IsNullOrEmpty(versionSubId))
                                {
                                    var path = (string)Registry.GetValue(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}", regPath, versionSubId), "InstallDir", "");
                                    if (!string.IsNullOrEmpty(path))
                                    {
                                        // The value is not returned at once: a non-empty
                                        // InstallDir found under the later Wow6432Node path
                                        // replaces one found under the native path.
                                        result = path;
                                    }
                                }
                            }
                        }
                    }

                    return result;
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return "";
        }

        public static string GetParametric1BatPath(string version)
        {
            var installDir = GetCreoInstallDir(version);
            var paramName = "parametric.bat";
            // Only the exact version string 1.0 uses parametric1.bat; every other version looks
            // for parametric.bat.
            if (version == "1.0")
            {
                paramName = "parametric1.bat";
            }
            if (!string.IsNullOrEmpty(installDir))
            {
                var batPath = Path.Combine(installDir, "bin", paramName);
                if (File.Exists(batPath))
                {
                    return batPath;
                }
            }

            return "";
        }

        private static string PrepareProePluginFolder(string version)
        {
            // Example: plugin folder C:\P and version creo30 give C:\P\Creo\creo30, the same
            // relative layout the start batch changes into.
            var proeFolder = Path.Combine(Common.GetPluginFolderPath(), "Creo", version);
            
            if (!Directory.Exists(proeFolder))
            {
                Directory.CreateDirectory(proeFolder);
            }

            return proeFolder;
        }
    }
}
