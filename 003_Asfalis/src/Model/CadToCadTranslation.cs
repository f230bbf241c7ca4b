/*
 * Describes a CAD-to-CAD conversion job made of optional writer, Dek and reader components, plus
 * input, output and post-processing settings. Execute serializes the job into the working
 * directory, hands it to the executor through Job.Run with the cad2cad command, and reads the
 * result file back. When the executor reports failure, SaveError first writes a failed result to
 * that same file, so the read still finds one. Deserialize restores a job from JSON and attaches
 * one new AsfalisConfiguration to the writer and reader trees.
 */
using Newtonsoft.Json;
using System.IO;
using System;
using System.Collections.Generic;

namespace Asfalis.Model
{
    /// <summary>
    /// Batch処理に使われるクラス
    /// </summary>
    public class CadToCadTranslation : Job
    {
        public const string JobInputFileName = "cad_to_cad_input.json";
        public const string RestartJobInputFileName = "restart_cad_to_cad_input.json";
        /// <summary>
        /// Shared with CadToCadTranslationResult, which reads and writes this file name in the
        /// working directory.
        /// </summary>
        internal const string ResultFileName = "cad_to_cad_result.json";

        public AsfalisComponent WriterComponent { get; set; }
        public AsfalisComponent DekComponent { get; set; }
        public AsfalisComponent ReaderComponent { get; set; }
        public string InputFilePath { get; set; }
        public string OutputFilePath { get; set; }

        /// <summary>リーダーに送る情報をファイルにして送ることは必須で、その「居場所」</summary>
        public string OnMemoryReaderInputDirectory { get; set; }
        public string OutputDirectory { get; set; }

        public string OutputResultPath
        {
            get
            {
                // Null when WorkingDirectory is unset.
                return WorkingDirectory != null ?
                    Path.Combine(WorkingDirectory, ResultFileName) : null;
            }
        }

        public bool ImportMode { get; set; }
        public bool RunWriterOnMemory { get; set; }
        public bool RunReaderOnMemory { get; set; }

        /// <summary>
        /// These flags are computed from other fields and need no input of their own, but Serialize
        /// still writes them.
        /// </summary>
        public bool IsEnfImport { get { return WriterComponent == null || string.IsNullOrEmpty(WriterComponent.ServiceId); } }
        public bool IsEnfExport { get { return ReaderCadId == Model.CadId.Enf; } }
        public bool IsSkipDek { get { return DekComponent == null; } }
        public bool IsIncremental { get; set; }
        public bool IsOnMemoryReaderFinished { get; set; }
        public DateTime StartedAt { get; set; }
        public string WriterCadId { get; set; }
        public string ReaderCadId { get; set; }
        public string ReaderCadVersion { get; set; }
        public string PostProcessCommand { get; set; }
        public string PostProcessCommandArgs { get; set; }
        public Dictionary<string, string> PostProcessCommandEnvs { get; set; }
        public bool WaitForPostProcessCommand { get; set; } = true; //! 基本的にTrue

        public CadToCadTranslationResult Execute(string textLogDestinationPath)
        {
            var command = "cad2cad";
            // The executor receives this job_input.json path, while LoadFromWorkingDirectory reads
            // JobInputFileName instead.
            var jobInputPath = Path.Combine(WorkingDirectory, "job_input.json");

            // WorkingDirectory must already exist; an existing file is overwritten.
            File.WriteAllText(jobInputPath, Serialize());

            base.Run(command, jobInputPath, textLogDestinationPath, StartedAt);

            // Null when the result file is missing or cannot be parsed, because the result loader
            // swallows errors.
            return CadToCadTranslationResult.LoadResultFromWorkingDirectory(WorkingDirectory);
        }
        
        public string Serialize()
        {
            // Writes every public property in indented form, including computed ones such as
            // OutputResultPath and the Is flags.
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public static CadToCadTranslation LoadFromWorkingDirectory(string workingDirectory,
            AsfalisConfigSetting.ConfigSetting configSetting)
        {
            // Returns null when the input file is absent; parse errors are not caught.
            var jobInputPath = Path.Combine(workingDirectory, JobInputFileName);
            if (!File.Exists(jobInputPath))
            {
                return null;
            }

            return Deserialize(File.ReadAllText(jobInputPath), configSetting);
        }

        /// <summary>
        /// Returns 0 when no command is set, 1 when starting the command throws, and otherwise the
        /// RunCommand result: the exit code when waiting, 0 when not.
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

        public static CadToCadTranslation Deserialize(string content,
            AsfalisConfigSetting.ConfigSetting configSetting)
        {
            var job = JsonConvert.DeserializeObject<CadToCadTranslation>(content);

            // One configuration instance is shared by the writer, the reader and their nested
            // components; DekComponent stays as deserialized.
            var asfalisConfiguration = new AsfalisConfiguration(configSetting);
            if (job.WriterComponent != null)
            {
                job.WriterComponent.SetAsfalisConfiguration(asfalisConfiguration);
            }
            if (job.ReaderComponent != null)
            {
                job.ReaderComponent.SetAsfalisConfiguration(asfalisConfiguration);
            }

            return job;
        }

        public string CreateAsfalisParameterText(AsfalisConfiguration asfalisConfiguration,
            bool isWriter)
        {
            // The chosen component and its ParameterSet must be non-null, or a
            // NullReferenceException follows.
            var component = isWriter ? WriterComponent : ReaderComponent;

            return component.ParameterSet.GenerateParameterText();
        }

        protected override void SaveError(string errorReason)
        {
            // Only the flag and reason are set, so ErrorMessage on the loaded result falls back to
            // this reason because ErrorCodeList is null.
            var result = new Model.CadToCadTranslationResult
            {
                Succeeded = false,
                ErrorReason = errorReason,
            };
            result.Save(WorkingDirectory);
        }
    }
}
