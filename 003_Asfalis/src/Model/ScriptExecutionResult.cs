using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace Asfalis.Model
{
    /// <summary>
    /// External script execution result file
    /// </summary>
    public class ScriptExecutionResult : ExecutionResult
    {
        /// <summary>
        /// Execution failure determination
        /// </summary>
        [JsonIgnore]
        public bool Failed => !Succeeded;

        /// <summary>
        /// Standard output log (log file deprecation countermeasure)
        /// </summary>
        public string StandardOutput { get; set; }

        /// <summary>
        /// Standard error log (log file deprecation countermeasure)
        /// </summary>
        public string StandardError { get; set; }

        /// <summary>
        /// Commutative diagram error list
        /// </summary>
        [JsonProperty("error_message_list")]
        public List<string> ErrorMessageList { get; set; }
        /// <summary>
        /// Output file list
        /// </summary>
        [JsonProperty("output_file_path")]
        public List<string> OutputFilePathList { get; set; }
        /// <summary>
        /// The last output file path of the execution process
        /// </summary>
        public string LastOutputFilePath
        {
            get
            {
                // Takes the last non-empty entry. This is null when the list is null or every
                // entry is empty.
                return OutputFilePathList?.LastOrDefault(f => !string.IsNullOrEmpty(f));
            }
            // Replaces the last non-empty entry in place. It never appends, so nothing happens
            // when the list is null or holds no non-empty entry.
            private set
            {
                if (OutputFilePathList == null) return;
                int lastIndex = OutputFilePathList.FindLastIndex(f => !string.IsNullOrEmpty(f));
                if (lastIndex >= 0)
                {
                    OutputFilePathList[lastIndex] = value;
                }
            }
        }

        /// <summary>
        /// Deserialize the execution result file into ExecutionResult
        /// </summary>
        /// <param name="jsonPath"></param>
        /// <returns>Deserialized ScriptExecutionResult class</returns>
        public static ScriptExecutionResult Deserialize(string jsonPath)
        {
            // A missing file gives null. Malformed JSON throws from the deserializer.
            if (!File.Exists(jsonPath)) return null;
            return JsonConvert.DeserializeObject<ScriptExecutionResult>(File.ReadAllText(jsonPath));
        }

        /// <summary>
        /// Load the result from the working directory
        /// </summary>
        /// <param name="workingDirectory">Working folder</param>
        /// <returns>Loaded conversion result</returns>
        public static ScriptExecutionResult LoadResultFromWorkingDirectory(string workingDirectory)
        {
            return Deserialize(Path.Combine(workingDirectory, ScriptExecution.ResultFileName));
        }
        /// <summary>
        /// Result save
        /// </summary>
        /// <param name="workingDirectory">Working folder</param>
        public void Save(string workingDirectory)
        {
            File.WriteAllText(Path.Combine(workingDirectory, ScriptExecution.ResultFileName), JsonConvert.SerializeObject(this, Formatting.Indented));
        }

        /// <summary>
        /// A rename is needed only when both paths are set, the current output file exists, and the
        /// full paths differ ignoring case.
        /// </summary>
        private bool IsNeedRename(string newPath)
        {
            return !string.IsNullOrEmpty(newPath) &&
                !string.IsNullOrEmpty(LastOutputFilePath) &&
                File.Exists(LastOutputFilePath) &&
                Path.GetFullPath(newPath).ToLower() != Path.GetFullPath(LastOutputFilePath).ToLower();
        }

        /// <summary>
        /// Change the last output file name of the executed process
        /// </summary>
        /// <param name="workingDirectory">Working folder</param>
        /// <param name="newPath">New output file path</param>
        public void RenameOutputFilePath(string workingDirectory, string newPath)
        {
            if (!IsNeedRename(newPath)) return;

            try
            {
                // If the move fails, for example because newPath already exists, both the file and
                // the saved result are left unchanged.
                File.Move(LastOutputFilePath, newPath);
            }
            catch
            {
                // Deprecation processing but CIM service crash should not occur, so ignore exception
                return;
            }

            // The path is updated and saved only after the move succeeds, so the JSON keeps naming
            // a file that exists on disk.
            LastOutputFilePath = newPath;

            Save(workingDirectory);
        }
    }
}
