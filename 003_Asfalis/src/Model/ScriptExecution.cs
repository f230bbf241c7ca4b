/*
 * Describes a scenario script job over a list of components. It carries input files, the script, a
 * parameter set path, a CAD id and version, and post-processing settings. Execute writes the job
 * as compact JSON into the working directory, runs it through Job.Run with the run_scenario
 * command, and reads the run result file back. If the executor call fails, SaveError writes a
 * failed result there first. Unlike CadToCadTranslation, loading from JSON does not attach an
 * AsfalisConfiguration to the components.
 */
using System.IO;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Asfalis.Model
{
    public class ScriptExecution : Job
    {
        public const string JobInputFileName = "script_execution_input.json";
        internal const string ResultFileName = "run_scenario_result.json";

        public string InputFilePath { get; set; }
        public string OutputFilePath { get; set; }
        public List<string> AdditionalInputFilePathList { get; set; }
        public string CadId { get; set; }
        public string OutputDirectoryPath { get; set; }

        public string OutputResultPath
        {
            get
            {
                // Null when WorkingDirectory is unset.
                return WorkingDirectory != null ?
                    Path.Combine(WorkingDirectory, ResultFileName) : null;
            }
        }

        public List<AsfalisComponent> AsfalisComponentList { get; set; }
        public string ScriptPath { get; set; }
        public string ScriptDisplayName { get; set; }
        public string ParamsetPath { get; set; }
        public DateTime StartedAt { get; set; }
        public bool WaitForPostProcessCommand { get; set; } = true; //! 基本的にTrue

        /// <summary>
        /// Both collections start empty, so a new job can be filled without null checks.
        /// </summary>
        public ScriptExecution()
        {
            AdditionalInputFilePathList = new List<string>();
            AdditonalJsonData = new Dictionary<string, string>();
        }
        /// <summary>
        /// If the ScriptExecution is referred by other software, these names may be removed. So if the meaning of the name is changed, better to create new other New parameters.
        /// </summary>
        public Dictionary<string, string> AdditonalJsonData { get; set; }
        public bool WriterOnMemory { get; set; }
        public string CadVersion { get; set; }
        public string PostProcessCommand { get; set; }
        public string PostProcessCommandArgs { get; set; }
        public Dictionary<string, string> PostProcessCommandEnvs { get; set; }
        public string ProcessId { get; set; }

        public ScriptExecutionResult Execute(string textLogDestinationPath)
        {
            var command = "run_scenario";
            // The executor receives this job_input.json path, while LoadFromWorkingDirectory reads
            // JobInputFileName instead.
            var jobInputPath = Path.Combine(WorkingDirectory, "job_input.json");

            File.WriteAllText(jobInputPath, Serialize());

            base.Run(command, jobInputPath, textLogDestinationPath, StartedAt);

            return ScriptExecutionResult.LoadResultFromWorkingDirectory(WorkingDirectory);
        }

        public string Serialize()
        {
            // Compact JSON, unlike the indented output of CadToCadTranslation.Serialize.
            return JsonConvert.SerializeObject(this, Formatting.None);
        }

        public static ScriptExecution Deserialize(string content)
        {
            return JsonConvert.DeserializeObject<ScriptExecution>(content);
        }

        /// <summary>
        /// Null when the input file is missing; malformed JSON throws.
        /// </summary>
        public static ScriptExecution LoadFromWorkingDirectory(string workingDirectory)
        {
            var jobInputPath = Path.Combine(workingDirectory, JobInputFileName);
            if (File.Exists(jobInputPath))
                return JsonConvert.DeserializeObject<ScriptExecution>(File.ReadAllText(jobInputPath));
            return null;
        }

        protected override void SaveError(string errorReason)
        {
            // Only the failure flag and reason are set, so ErrorCodeList stays null.
            var result = new Model.ScriptExecutionResult
            {
                Succeeded = false,
                ErrorReason = errorReason,
            };
            result.Save(WorkingDirectory);
        }

        /// <summary>
        /// Same contract as in CadToCadTranslation: 0 when no command is set, 1 if starting it
        /// throws, and otherwise the RunCommand result.
        /// </summary>
        public int RunPostProcessCommand()
        {
            if (string.IsNullOrEmpty(PostProcessCommand))
            {
                return 0;
            }

            try
            {
                return RunCommand(PostProcessCommand, PostProcessCommandArgs, PostProcessCommandEnvs,
                    WaitForPostProcessCommand);
            }
            catch (Exception)
            {
                return 1;
            }
        }
    }
}
