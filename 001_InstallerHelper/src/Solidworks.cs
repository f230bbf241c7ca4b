/*
 * Finds the install folder from a versioned registry subkey's Setup values, and writes a start
 * batch that runs the executable in that folder. GetSolidworksInstallDir returns an empty string
 * when nothing matches. CreateStartBat builds its file name through StartSolidworksBatchPath, so
 * both always agree on the name.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace InstallerHelper
{
    public static class Solidworks
    {
        public static string GetSolidworksInstallDir(string version)
        {
            var regPath = @"SOFTWARE\SolidWorks";

            try
            {
                using (var regKey = Registry.LocalMachine.OpenSubKey(regPath))
                {
                    if (regKey != null)
                    {
                        foreach (var subRegKey in regKey.GetSubKeyNames())
                        {
                            // Only the subkey name is lowercased, so version must already be
                            // lowercase to match. The first match with a non-empty folder value
                            // wins.
                            if (subRegKey.ToLower() == "solidworks " + version)
                            {
                                var registryPath = (string)Registry.GetValue(string.Format("HKEY_LOCAL_MACHINE\\{0}\\{1}\\Setup", regPath, subRegKey), "SolidWorks Folder", "");

                                if (!string.IsNullOrEmpty(registryPath))
                                {
                                    return registryPath;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // ignored
            }

            return "";
        }

        public static string StartSolidworksBatchPath(string pluginFolder, string version)
        {
            return Path.Combine(pluginFolder, "start_SOLIDWORKS_" + version + ".bat");
        }

        public static string CreateStartBat(string pluginFolder, string cadInstallDir, string version)
        {
            var path = StartSolidworksBatchPath(pluginFolder, version);

            // {0} is the install folder to change into and {1} the executable. start gets an empty
            // quoted title so that the quoted program path is not taken as the window title.
            var text = @"@echo off
call ""%~dp0common_environment.bat""

cd /d ""{0}""

if not exist ""{1}"" (
  echo ""{1}"" does not exist
  echo Please create shortcut with valid CAD installation path
  pause
  goto :eof
)

start """" ""{1}"" %*

@echo on
";
            text = String.Format(text, cadInstallDir, Path.Combine(cadInstallDir, "SLDWORKS.exe"));

            File.WriteAllText(path, text, System.Text.Encoding.Default);

            return path;
        }
    }
}
