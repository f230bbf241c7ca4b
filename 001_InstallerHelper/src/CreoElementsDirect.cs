/*
 * Finds the install folder of a SolidDesigner release from the HKLM registry key
 * SOFTWARE\CoCreate\SolidDesigner, choosing the bin folder for the OS bitness. Errors and no match
 * give "".
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace InstallerHelper
{
    public static class CreoElementsDirect
    {
        public static string GetInstallDir(string version)
        {
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\CoCreate\SolidDesigner"))
                {
                    if (key != null)
                    {
                        foreach (var subKeyName in key.GetSubKeyNames())
                        {
                            // The match is on the "version." prefix, so "20" matches "20.1" but
                            // not "201.0". The first subkey in enumeration order with a non-empty
                            // PathName wins.
                            if (subKeyName.StartsWith(version + "."))
                            {
                                var pathName =
                                    (string)Registry.GetValue(
                                        $@"HKEY_LOCAL_MACHINE\SOFTWARE\CoCreate\SolidDesigner\{subKeyName}",
                                        "PathName", "");
                                if (!String.IsNullOrEmpty(pathName))
                                {
                                    // For example, PathName C:\SD on a 64-bit OS gives
                                    // C:\SD\binx64.
                                    var binFolder = Environment.Is64BitOperatingSystem ? @"binx64" : "binNT";
                                    return Path.Combine(pathName, binFolder);
                                }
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
    }
}
