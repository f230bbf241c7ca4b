/*
 * Prepares the environment for running the plug-in inside installations found through
 * HKEY_LOCAL_MACHINE. An environment text is either merged from an existing base file, with
 * plug-in folders appended to its search-path lines, or generated by running the installation's
 * setcatenv.exe. CreateOrMergeEnvTextForV5 picks between the two, and CreateOrMergeEnvTextForUcpV5
 * supplies its paths under the plug-in folder. GetV5InstallDir picks the highest-numbered registry
 * entry for a target OS. CreateStartV5Bat writes a launcher batch that starts CATSTART.exe with an
 * environment from the CATIAV5\<version> folder next to the batch. Every member is static.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace InstallerHelper
{
    public class V5
    {
        public const string CadId = "117";
        public const string KeyOriginalEnvFilePath = "OriginalEnvFilePath";

        #region Private static methods

        /// <summary>
        /// Runs setcatenv.exe from osdsDir\code\bin to generate catEnvFileName in envDirPath, with
        /// osdsDir and installDir as the two search paths. Returns false when the tool is missing.
        /// </summary>
        private static bool CreateEnvTextForV5(string installDir, string osdsDir, string envDirPath, string catEnvFileName)
        {
            var setCatEnvPath = Path.Combine(osdsDir, "code", "bin", "setcatenv.exe");

            if (!File.Exists(setCatEnvPath))
            {
                return false;
            }

            //EnvFile環境生成先
            var args = "";
            //インストールパス指定
            args = args + " -p \"" + osdsDir + ";" + installDir + "\"";
            //環境ファイル名指定
            args = args + " -e " + catEnvFileName;
            //環境ファイル作成先指定
            args = args + " -d \"" + envDirPath + "\"";
            //起動用アイコンの作成をさせない
            //環境ファイルで切り換えるのでショートカット用アイコンは不要
            args += " -icon no";
            //スタートメニューの作成をさせない
            args += " -menu no";

            // The arguments come out as, for example, -p "C:\O;C:\I" -e Env.txt -d "C:\D" -icon no
            // -menu no. Paths arrive without trailing backslashes, because under the usual Windows
            // command-line rules a backslash before a closing quote escapes it.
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
                    // Success means the tool ended within the 10-second wait and returned 0.
                    // Because && short-circuits, ExitCode is read only after the process exits;
                    // reading it on a running process would throw.
                    return exited && p.ExitCode == 0;
                }
            }
            catch (Exception e)
            {
                // Failures from starting or reading the process are printed and reported as false
                // rather than thrown.
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// Reads osdsDir\EnvDir.txt and returns its last line, so a multi-line file yields only the
        /// final entry. A missing or empty file gives an empty string.
        /// </summary>
        public static string GetDefaultEnvDir(string osdsDir)
        {
            var envDirTxtPath = Path.Combine(osdsDir, "EnvDir.txt");

            var envDir = "";
            if (!File.Exists(envDirTxtPath))
            {
                return envDir;
            }

            using (var sr = new StreamReader(envDirTxtPath))
            {
                while (sr.Peek() > -1)
                {
                    envDir = sr.ReadLine();
                }
            }

            return envDir;
        }

        /// <summary>
        /// Joins the last line of EnvDir.txt with the last line of EnvName.txt. Example: C:\E and
        /// MyEnv give C:\E\MyEnv.txt. The result is an empty string when EnvName.txt or the
        /// combined file is missing.
        /// </summary>
        public static string GetDefaultEnvFilePath(string osdsDir)
        {
            var envDir = GetDefaultEnvDir(osdsDir);

            var envName = "";
            var envNameFilePath = Path.Combine(osdsDir, "EnvName.txt");
            if (!File.Exists(envNameFilePath))
            {
                return envName;
            }
            using (var sr = new StreamReader(envNameFilePath))
            {
                while (sr.Peek() > -1)
                {
                    envName = sr.ReadLine();
                }
            }

            // Joined with a literal backslash rather than Path.Combine. When EnvDir.txt is
            // missing, the directory part is empty and the path starts at the drive root.
            var classicEnvFilePath = envDir + "\\" + envName + ".txt";

            if (!File.Exists(classicEnvFilePath))
            {
                return "";
            }

            return classicEnvFilePath;
        }

        /// <summary>
        /// Copies catEnvFilePath line by line to newEnvFileDir\newEnvFileName. For every
        /// semicolon-separated entry in installDir it appends plug-in subfolders to the listed
        /// search-path lines; all other lines pass through unchanged.
        /// </summary>
        private static bool MergeEnvTextForV5(string installDir, string newEnvFileDir, string newEnvFileName, string catEnvFilePath)
        {
            // Returns false before opening anything, so no output file is created when the base
            // file is missing.
            if (!File.Exists(catEnvFilePath))
            {
                return false;
            }

            var result = true;

            var newEnvFilePath = Path.Combine(newEnvFileDir, newEnvFileName);
            // Example: installDir C:\A;C:\B with the line CATDLLPath=C:\X writes
            // CATDLLPath=C:\X;C:\A\code\bin;C:\B\code\bin.
            var folders = installDir.Split(';');

            using (var sr = new StreamReader(catEnvFilePath))
            {
                // new StreamWriter(path) overwrites any existing output file.
                using (var writer = new StreamWriter(newEnvFilePath))
                {
                    try
                    {
                        while (sr.Peek() > -1)
                        {
                            var line = sr.ReadLine();

                            // The prefix test is repeated on the already extended line for each
                            // folder. Appending leaves the prefix unchanged, so every folder lands
                            // on the same line.
                            for (var i = 0; i < folders.Length; i++)
                            {
                                // Prefixes are compared case-insensitively in the current culture,
                                // so catdllpath= also matches.
                                if (line.StartsWith("CATDLLPath=", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    line = line + ";" + folders[i] + @"\code\bin";
                                }
                                else if (line.StartsWith("CATDictionaryPath=", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    line = line + ";" + folders[i] + @"\code\dictionary";
                                }
                                else if (line.StartsWith("CATGraphicPath=", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // Graphic lines receive six subfolders per install folder, in
                                    // this order.
                                    line = line + ";" + folders[i] + @"\resources\graphic";
                                    line = line + ";" + folders[i] + @"\resources\graphic\icons";
                                    line = line + ";" + folders[i] + @"\resources\graphic\figures";
                                    line = line + ";" + folders[i] + @"\resources\graphic\splashscreens";
                                    line = line + ";" + folders[i] + @"\resources\graphic\symbols";
                                    line = line + ";" + folders[i] + @"\resources\graphic\textures";
                                }
                                else if (line.StartsWith("CATMsgCatalogPath=", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    line = line + ";" + folders[i] + @"\resources\msgcatalog";
                                }
                                else if (line.StartsWith("CATKnowledgePath=", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    line = line + ";" + folders[i] + @"\resources\knowledge";
                                }
                                else if (line.StartsWith("PATH=", StringComparison.CurrentCultureIgnoreCase))
                                {
                                    // PATH gets the same code\bin folder that CATDLLPath receives.
                                    line = line + ";" + folders[i] + @"\code\bin";
                                }
                            }

                            writer.WriteLine(line);
                        }
                    }
                    catch (Exception e)
                    {
                        // A read or write error stops the copy and returns false; lines already
                        // written stay in the output file.
                        Console.WriteLine(e.Message);
                        result = false;
                    }
                }
            }

            return result;
        }

        #endregion Private static methods

        /// <summary>
        /// ベースEnv.txtのパスにファイルが存在する場合は読み込みして出力する
        /// ベースEnvTextパスにファイルが存在しない場合は新規に作成する
        /// </summary>
        public static bool CreateOrMergeEnvTextForV5(string installDir, string osdsDir, string envFileDir, string envFileName, string baseEnvFilePath)
        {
            // With an existing base file only the merge runs, and osdsDir is not used. Otherwise
            // setcatenv.exe builds the file from scratch, and baseEnvFilePath is ignored.
            if (File.Exists(baseEnvFilePath))
            {
                // Trimming trailing backslashes keeps the appended subpaths from doubling the
                // separator, as in C:\A\\code\bin. A null path throws in RemoveEndBackslash.
                return MergeEnvTextForV5(
                    RemoveEndBackslash(installDir),
                    RemoveEndBackslash(envFileDir),
                    envFileName,
                    baseEnvFilePath
                );
            }

            return CreateEnvTextForV5(
                RemoveEndBackslash(installDir),
                RemoveEndBackslash(osdsDir),
                RemoveEndBackslash(envFileDir),
                envFileName
            );
        }

        public static bool CreateOrMergeEnvTextForUcpV5(string installDir, string osdsDir, string version, string baseEnvFilePath)
        {
            // Env files go to CATIAV5\<version> under the plug-in folder, the same relative folder
            // the batch from CreateStartV5Bat uses as its environment directory.
            var envFileDir = Path.Combine(Common.GetPluginFolderPath(), "CATIAV5", version);

            if (!Directory.Exists(envFileDir))
            {
                Directory.CreateDirectory(envFileDir);
            }

            // The platform comes from the end of osdsDir: C:\O\intel_a\ ends with intel_a after
            // trimming, so it selects intel_a. Any other ending selects win_b64, and the test is
            // case-sensitive.
            var platform = RemoveEndBackslash(osdsDir).EndsWith("intel_a") ? "intel_a" : "win_b64";

            // Example: installDir C:\I, version B21 and win_b64 give C:\I\CATIAV5_B21\FBT\win_b64
            // as the folder added to the search paths.
            var elyFbtFolder = Path.Combine(installDir, "CATIAV5_" + version, "FBT", platform);
            var envFileName = "ELY_CATIAV5_UCP_" + version + ".txt";

            return CreateOrMergeEnvTextForV5(elyFbtFolder, osdsDir, envFileDir, envFileName, baseEnvFilePath);
        }

        public static string GetV5InstallDir32(string version)
        {
            return GetV5InstallDir(version, "INTEL");
        }

        public static string GetV5InstallDir64(string version)
        {
            return GetV5InstallDir(version, "WIN64");
        }

        /// <summary>
        /// Scans the numeric subkeys of the version key. It keeps the highest-numbered one whose
        /// OSNAME exactly equals targetOsName and whose DEST_FOLDER_OSDS folder exists, and returns
        /// that folder with \code\bin appended.
        /// </summary>
        public static string GetV5InstallDir(string version, string targetOsName)
        {
            var regPath = string.Format(@"SOFTWARE\Dassault Systemes\{0}", version);

            try
            {
                int regVersionKeyInt = -1;
                string regVersionKey = null;
                using (var regKey = Registry.LocalMachine.OpenSubKey(regPath))
                {
                    if (regKey != null)
                    {
                        foreach (var subRegKey in regKey.GetSubKeyNames())
                        {
                            int subRegKeyInt = 0;
                            // Non-numeric names are skipped. regVersionKeyInt rises only on a full
                            // match, so a higher key that fails does not hide a lower valid one,
                            // and enumeration order does not matter.
                            if (int.TryParse(subRegKey, out subRegKeyInt)
                                && subRegKeyInt > regVersionKeyInt)
                            {
                                var regPath2 = string.Format(@"{0}\{1}", regPath, subRegKey);

                                var subKey = Registry.LocalMachine.OpenSubKey(regPath2);
                                if (subKey != null)
                                {
                                    // The subkey is opened only to confirm it exists and is closed
                                    // at once; its values are then read through Registry.GetValue
                                    // with the full key name.
                                    subKey.Close();
                                    var registryPath2 = string.Format("HKEY_LOCAL_MACHINE\\{0}", regPath2);
                                   
                                    string osName = (string)Registry.GetValue(registryPath2, "OSNAME", null );
                                    if (osName == targetOsName)
                                    {
                                        var installDir = (string)Registry.GetValue(registryPath2, "DEST_FOLDER_OSDS", null);

                                        if (!string.IsNullOrEmpty(installDir))
                                        {
                                            if (Directory.Exists(installDir))
                                            {
                                                regVersionKeyInt = subRegKeyInt;
                                                // Example: subkey 2 with DEST_FOLDER_OSDS C:\O gives
                                                // C:\O\code\bin.
                                                regVersionKey = installDir + "\\code\\bin";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Returns null when no subkey qualifies or the version key is missing; the empty
                // string below comes only after an exception.
                return regVersionKey;
            }
            catch (Exception)
            {
                // ignored
            }

            return "";
        }

        #region Private Static Methods

        [DebuggerStepThrough]
        private static string RemoveEndBackslash(string str)
        {
            // Removes every trailing backslash, so C:\A\\ becomes C:\A and a root such as C:\
            // becomes C:.
            return str.TrimEnd('\\');
        }

        #endregion Private Static Methods

        public static string StartV5BatPath(string pluginFolder, string version)
        {
            // Every uppercase B becomes R, in the file name only: version B21 gives
            // start_V5R21.bat.
            version = version.Replace("B", "R");

            return Path.Combine(pluginFolder, "start_V5" + version + ".bat");
        }

        public static string CreateStartV5Bat(string pluginFolder, string osdsFolder, string version)
        {
            var path = StartV5BatPath(pluginFolder, version);

            // The environment name and directory keep the unreplaced version, so B21 produces
            // start_V5R21.bat, which uses ELY_CATIAV5_B21 from CATIAV5\B21 beside the batch.
            // osdsFolder must be the folder that holds code\bin, because the batch appends
            // \code\bin\CATSTART.exe to it. %* passes the batch's arguments after -object.
            var text = @"@echo off
call ""%~dp0common_environment.bat""

set ENVNAME=ELY_CATIAV5_" + version + @"
set ELY_CAA_KEEP_LOCALE_C=1
set ELYSIUM_FOLDER_OSDS=" + osdsFolder + @"
set ELYSIUM_ENVDIR=%~dp0CATIAV5\" + version + @"

set CATSTART_EXE=%ELYSIUM_FOLDER_OSDS%\code\bin\CATSTART.exe
if exist ""%CATSTART_EXE%"" (
  start """" ""%CATSTART_EXE%"" -env %ENVNAME% -direnv ""%ELYSIUM_ENVDIR%"" -run ""CNEXT.exe"" -nowindow -object %*
) else (
  echo ""%CATSTART_EXE%"" does not exist
  pause
)

@echo on
";

            File.WriteAllText(path, text, System.Text.Encoding.Default);

            return path;
        }
    }
}
