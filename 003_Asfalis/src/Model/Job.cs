/*
 * Base for executor jobs, holding the working directory, module, license and tool paths. Run
 * passes a command and a job input path to the executor from ExecutorServiceFactory. On failure it
 * calls the SaveError hook, which subclasses override to write a failed result; on success it
 * merges the elybatch.log files of the numbered subdirectories and appends a timing report.
 * RunCommand starts external programs for post-processing. The session id helpers build short ids
 * from a day count and a GUID.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Asfalis.Model
{
    public class Job
    {
        internal const string StdOutFileName = "stdout.log";
        internal const string StdErrFileName = "stderr.log";
        public const string ElybatchLogFileName = "elybatch.log";
        public const string CancelFileName = "killprocess";

        public string WorkingDirectory { get; set; }
        public string ModuleDirectory { get; set; }
        public string LicenseServer { get; set; }
        public string LicensePort { get; set; }
        public string EnvironmentVariables { get; set; }
        public string AsfalisConfigSettingXmlPath { get; set; }
        public string JobSchedulerExePath { get; set; }
        public string AsfalisProcExePath { get; set; }
        public string AsfalisComponentTimeout { get; set; }
        
        /// <summary>
        /// Does nothing here; subclasses write a result file so callers still find one after a
        /// failed run.
        /// </summary>
        protected virtual void SaveError(string errorReason) { }

        public void CollectElybatchLog(string logDestination, string additionalAsciiText = null)
        {
            var concatenatedLogPath = Path.Combine(WorkingDirectory, ElybatchLogFileName);
            var directoryPaths = Directory.GetDirectories(WorkingDirectory);

            // Sort directories by original order (number prefix)
            var sortedDirPaths = new List<string>(directoryPaths);
            // Example: "3_a" and "10_b" both have prefixes, so 3 - 10 puts "3_a" first, where
            // ordinal order would put "10_b" first. If either name lacks a positive prefix,
            // ordinal comparison decides.
            sortedDirPaths.Sort((x, y) =>
            {
                var n1 = 0;
                var n2 = 0;
                var nameX = Path.GetFileName(x);
                var nameY = Path.GetFileName(y);
                var match = System.Text.RegularExpressions.Regex.Match(nameX, @"^(\d+)_");
                if (match.Success) int.TryParse(match.Groups[1].Value, out n1);
                match = System.Text.RegularExpressions.Regex.Match(nameY, @"^(\d+)_");
                if (match.Success) int.TryParse(match.Groups[1].Value, out n2);
                if (n1 > 0 && n2 > 0) return (n1 - n2);

                return string.Compare(nameX, nameY, StringComparison.Ordinal);
            });

            // Logs are joined as raw bytes with no separator, so each file keeps its own encoding.
            var concatenatedBytes = new List<byte>();

            foreach (var directoryPath in sortedDirPaths)
            {
                var path = Path.Combine(directoryPath, ElybatchLogFileName);
                if (File.Exists(path))
                {
                    concatenatedBytes.AddRange(File.ReadAllBytes(path));
                }
            }

            if (!string.IsNullOrEmpty(additionalAsciiText))
            {
                // ASCII encoding turns any non-ASCII character into a question mark.
                byte[] additionalBytes = Encoding.ASCII.GetBytes(additionalAsciiText);
                concatenatedBytes.AddRange(additionalBytes);
            }

            // Written even when no subdirectory has a log; the file then holds only the report, or
            // nothing at all.
            File.WriteAllBytes(concatenatedLogPath, concatenatedBytes.ToArray());

            if (logDestination != null && File.Exists(concatenatedLogPath))
            {
                // Overwrites an existing file at the destination.
                File.Copy(concatenatedLogPath, logDestination, true);
            }
        }

        /// <summary>
        /// アダプター呼び出し元でResult（ここではrun_scenario_result.json、cad to cad resultは別途治具中で記録）を作成した後に
        /// 呼び出すこと。
        /// 実体はSF-API共通のelybatch.logの文字列末端に文章を追加するのみ。
        /// </summary>
        /// <param name="additionalText">elybatch.logに追記する文字列</param>
        public void AppendElyBatchLogInPostProcess(string additionalText)
        {
            try
            {
                var logFile = Path.Combine(WorkingDirectory, ElybatchLogFileName);
                if (!File.Exists(logFile)
                    || string.IsNullOrEmpty(additionalText))
                {
                    return;
                }

                File.AppendAllText(logFile, additionalText);
            }
            catch (Exception)
            {

            }
        }
        
        public static string GenerateSessionId()
        {
            var guid = Guid.NewGuid().ToString();

            return GenerateSessionIdFromGuid(guid);
        }
        internal static string GenerateSessionIdFromGuid(string guid)
        {
            // The id is the number of whole days since a fixed reference date, in lowercase
            // hexadecimal, followed by the first five GUID characters. For example, 4000 days and
            // a GUID starting "3f2a9" give "fa03f2a9". The GUID must have at least five
            // characters.
            var counterDate = DateTime.Now;
            var useDate = DateTime.Parse("2014/11/1");
            var historyId = Convert.ToString((counterDate - useDate).Days, 16) + guid.Substring(0, 5);

            return historyId;
        }

        protected void Run(string command, string jobInputPath, 
            string textLogDestinationPath, DateTime startedAt)
        {
            string errorMessage;
            var adapter = ExecutorService.ExecutorServiceFactory.Instance.ExecutorService;
            // On failure no logs are collected, so elybatch.log and textLogDestinationPath are
            // left untouched.
            if (adapter.Convert(command, jobInputPath, out errorMessage) == false)
            {
                SaveError(errorMessage);
                return;
            }

            // The report is appended after all collected logs.
            CollectElybatchLog(textLogDestinationPath, GenerateTranslationReport(startedAt));
        }

        // Must not throw exception.
        private string GenerateTranslationReport(DateTime startedAt)
        {
            var builder = "================================================================================\n";
            var endedAt = DateTime.Now;
            try
            {
                // Duration gives the absolute span, so an end before the start still prints a
                // positive time. For example, 1 day 2 h 3 min 4 s prints "1 day(s) 02:03:04",
                // because hh shows only the hours within the day.
                var elapsedTime = (endedAt - startedAt).Duration();
                builder += " Total Execution Time : ";
                if (elapsedTime.Days > 0)
                    builder += string.Format("{0} day(s) ", elapsedTime.ToString(@"%d"));
                builder += string.Format("{0}\n", elapsedTime.ToString(@"hh\:mm\:ss"));
            }
            catch (Exception)
            {

            }
            // The closing rule is added outside the try, so the report keeps both rules even if
            // formatting the time fails.
            builder += "================================================================================\n";
            return builder;
        }

        public int RunCommand(string command, string args, Dictionary<string, string> envs, bool bWait)
        {
            // UseShellExecute must be false for the environment variables set below to take
            // effect.
            var startInfo = new ProcessStartInfo
            {
                FileName = command,
                Arguments = args,
                CreateNoWindow = true,
                UseShellExecute = false
            };
            if (envs != null && envs.Count > 0)
            {
                foreach (var item in envs)
                {
                    // Entries replace inherited variables of the same name.
                    startInfo.EnvironmentVariables[item.Key] = item.Value;
                }
            }
            // Returns the exit code when waiting, 0 without waiting, and 1 when Process.Start
            // gives no process. Disposing the Process object does not stop a process that is still
            // running.
            using (var process = Process.Start(startInfo))
            {
                if (process != null)
                {
                    if (bWait)
                    {
                        process.WaitForExit();
                        return process.ExitCode;
                    }
                    else return 0;
                }
            }
            return 1;
        }
    }
}
