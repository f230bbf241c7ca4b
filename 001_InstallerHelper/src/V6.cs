/*
 * Mirrors the V5 class for a second family of installations. It finds an installation folder
 * through HKEY_LOCAL_MACHINE, generates an environment file by running setcatenv.exe, writes a
 * start_3DEX_<version>.bat launcher and recognises files by their leading bytes.
 * CreateOrMergeEnvTextForV6 always runs the tool and uses baseEnvFilePath as the compatibility
 * source when that file exists. Every member is static and none shares state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Microsoft.Win32;

namespace InstallerHelper
{
    public class V6
    {
        public const string CadId = "195";
        public const string KeyOriginalEnvFilePath = "OriginalEnvFilePath";

        #region Private methods

        /// <summary>
        /// Works like the V5 generator, but passes only installDir to -p, adds -desktop no and
        /// feeds a compatibility environment file through -cf.
        /// </summary>
        private static bool CreateEnvTextForV6(string installDir, string osdsDir, string envDirPath, string catEnvFileName, string baseEnvFileName)
        {
            var setCatEnvPath = Path.Combine(osdsDir, "code", "bin", "setcatenv.exe");

            if (!File.Exists(setCatEnvPath))
            {
                return false;
            }

            var compatibilityEnvTextPath = baseEnvFileName;
            // Falls back to CATENV\ENV.txt beside osdsDir when baseEnvFileName is empty or
            // missing. Example: C:\D\win_b64 gives C:\D\win_b64\..\CATENV\ENV.txt, passed with the
            // .. segment as it stands.
            if (string.IsNullOrEmpty(compatibilityEnvTextPath) || !File.Exists(compatibilityEnvTextPath))
            {
                compatibilityEnvTextPath = osdsDir + @"\..\CATENV\ENV.txt";
            }

            //EnvFile環境生成先
            var args = "";

            //ファイル環境ファイル指定
            args = args + " -cf \"" + compatibilityEnvTextPath + "\"";
            //環境ファイル名指定
            args = args + " -e " + catEnvFileName;
            //インストールパス指定
            args = args + " -p \"" + installDir + "\"";
            //環境ファイル作成先指定
            args = args + " -d \"" + envDirPath + "\"";
            //デスクトップへのショートカット作成をさせない
            args += " -desktop no";
            //起動用アイコンの作成をさせない
            //環境ファイルで切り換えるのでショートカット用アイコンは不要
            args += " -icon no";
            //スタートメニューの作成をさせない
            args += " -menu no";

            var psi = new ProcessStartInfo();
            psi.FileName = setCatEnvPath;
            psi.Arguments = args;
            psi.CreateNoWindow = true;
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            try
            {
                using (var p = Process.Start(psi))
                {
                    //コンソールと同期
                    var exited = p.WaitForExit(10000);
                    //バッチの終了を待つ
                    Console.WriteLine(p.StandardOutput.ReadToEnd());
                    Console.WriteLine(p.StandardError.ReadToEnd());
                    // Success needs an exit within 10 seconds and exit code 0. ExitCode is not
                    // read when the wait timed out.
                    return exited && p.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return false;
            }
        }

        #endregion Private methods

        /// <summary>
        /// ベースEnv.txtのパスにファイルが存在する場合は読み込みして出力する
        /// ベースEnvTextパスにファイルが存在しない場合は新規に作成する
        /// </summary>
        public static bool CreateOrMergeEnvTextForV6(string installDir, string osdsDir, string envFileDir, string envFileName, string baseEnvFilePath)
        {
            // Only the directory arguments are trimmed; baseEnvFilePath is passed unchanged.
            return CreateEnvTextForV6(
                RemoveEndBackslash(installDir),
                RemoveEndBackslash(osdsDir),
                RemoveEndBackslash(envFileDir),
                envFileName,
                baseEnvFilePath
            );
        }

        public static string GetV6InstallDir64(string version)
        {
            return GetV6InstallDir(version, "win_b64");
        }

        /// <summary>
        /// Looks under the Desktop key for version. For each subkey, its Path folder must exist,
        /// its Osds value must exactly equal targetOsName, and Path\Osds must exist as well.
        /// </summary>
        public static string GetV6InstallDir(string version, string targetOsName)
        {
            var regPath = string.Format(@"SOFTWARE\Dassault Systemes\V6\{0}\Desktop", version);

            try
            {
                string regVersionKeyString = "";
                using (var regKey = Registry.LocalMachine.OpenSubKey(regPath))
                {
                    if (regKey != null)
                    {
                        foreach (var subRegKey in regKey.GetSubKeyNames())
                        {
                            var regPath2 = string.Format(@"{0}\{1}", regPath, subRegKey);
                            var subKey = Registry.LocalMachine.OpenSubKey(regPath2);
                            if (subKey != null)
                            {
                                subKey.Close();
                                var registryPath2 = string.Format("HKEY_LOCAL_MACHINE\\{0}", regPath2);
                                string installDir = (string)Registry.GetValue(registryPath2, "Path", null);
                                if (!string.IsNullOrEmpty(installDir))
                                {
                                    if (Directory.Exists(installDir))
                                    {
                                        string osName = (string)Registry.GetValue(registryPath2, "Osds", null);
                                        if (osName == targetOsName)
                                        {
                                            // Example: Path C:\D and Osds win_b64 give
                                            // C:\D\win_b64.
                                            installDir = string.Format("{0}\\{1}", installDir, osName);

                                            if (Directory.Exists(installDir))
                                            {
                                                // There is no break, so when several subkeys qualify
                                                // the last one enumerated wins.
                                                regVersionKeyString = installDir;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Returns an empty string when nothing qualifies or the key is missing, the same
                // as after an exception.
                return regVersionKeyString;
            }
            catch (Exception)
            {
                // ignored
            }

            return "";
        }

        #region Private static methods

        [DebuggerStepThrough]
        private static string RemoveEndBackslash(string str)
        {
            return str.TrimEnd('\\');
        }

        #endregion Private static methods

        public static string StartV6BatPath(string pluginFolder, string version)
        {
            // The start_3DEX_ prefix is 11 characters long, which the batch relies on to recover
            // the version from its own file name.
            return Path.Combine(pluginFolder, "start_3DEX_" + version + ".bat");
        }

        public static string CreateStartV6Bat(string pluginFolder, string cadInstallDir, string envFileDir, string version)
        {
            var path = StartV6BatPath(pluginFolder, version);

            // %~n0 is the batch name without its extension, and :~11 drops the 11-character
            // start_3DEX_ prefix. So start_3DEX_V1.bat asks for environment ELY_3DEX_ASL_V1, and
            // renaming the file changes the environment it asks for. If code\bin\CATSTART.exe is
            // absent under cadInstallDir, the batch stops with a message.
            var text = @"@echo off
call ""%~dp0common_environment.bat""

set CATIAV6_DIR=" + cadInstallDir + @"

set CADVer=%~n0
set CADVer=%CADVer:~11%

set CATSTART_EXE=%CATIAV6_DIR%\code\bin\CATSTART.exe
if not exist ""%CATSTART_EXE%"" (
  echo ""%CATSTART_EXE%"" does not exist
  pause
  goto :eof
)
 
start """" ""%CATSTART_EXE%"" -run 3DEXPERIENCE -env ELY_3DEX_ASL_%CADVer% -direnv """ + envFileDir + @""" -nowindow -object %*

@echo on
";

            File.WriteAllText(path, text, System.Text.Encoding.Default);

            return path;
        }
        /// <summary>
        /// Returns true when the file starts with either of two fixed byte signatures of different
        /// lengths.
        /// </summary>
        public static bool Is3DEXFile(string filePath)
        {
            var headerPatterns = new List<byte[]>() {
                new byte[] { 0x23, 0x33, 0x44, 0x45, 0x58 },
                new byte[] { 0x5B, 0x4D, 0x6F, 0x64, 0x65, 0x6C, 0x5D },
            };

            return HasFileHeader(filePath, headerPatterns);
        }

        private static bool HasFileHeader(string filePath, List<byte[]> headerPatterns)
        {
            // Reads once, up to the longest pattern length, and compares each pattern only when at
            // least that many bytes were read. Example: a 6-byte file can match the 5-byte pattern
            // but never the 7-byte one.
            var maxPatternLength = headerPatterns.Max(pattern => pattern.Length);
            var buffer = new byte[maxPatternLength];
            int readBytes = 0;

            using (var reader = File.OpenRead(filePath))
            {
                readBytes = reader.Read(buffer, 0, buffer.Length);
            }

            return headerPatterns.Exists(pattern =>
                pattern.Length <= readBytes ? buffer.Take(pattern.Length).SequenceEqual(pattern) : false
            );
        }
    }
}
