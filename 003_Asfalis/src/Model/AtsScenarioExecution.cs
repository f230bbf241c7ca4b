/*
 * Describes one scenario job for a remote ATS service; it is stored as indented JSON in the
 * working directory under JobInputFileName and reloaded from there. Execute logs in and copies the
 * input file and its sibling files into a per-job folder on the upload file server. It then enters
 * the job, first registering a job lot when JobLotId is 0, writes the returned ids back to the
 * input JSON, and blocks until the job ends. On success the result folder is copied into
 * OutputDirectoryPath along with a checkout file recording the job lot id, and finally a small
 * result JSON with the outcome is written to the working directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Elysium.AtsSdk.Model;
using Newtonsoft.Json;

namespace Asfalis.Model
{
    public class AtsScenarioExecution : Job
    {
        public const string JobInputFileName = "ats_scenario_execution_input.json";
        internal const string ResultFileName = "ats_scenario_result.json";

        public DateTime StartedAt { get; set; }
        public string OutputDirectoryPath { get; set; }
        public string ScenarioDisplayName { get; set; }
        public string InputFilePath { get; set; }

        public string ToolType { get; set; }
        public string CadId { get; set; }
        public string ElVersion { get; set; }
        public string AtsUrl { get; set; }
        public string AtsLoginName { get; set; }
        public string AtsPassword { get; set; }
        public int AtsUploadFileServerId { get; set; }
        public string AtsUploadFileServerPath { get; set; }
        public int? ScenarioId { get; set; }
        public int JobLotId { get; set; }
        public int JobLotIdTemplateId { get; set; }
        public int JobId { get; set; }

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public static AtsScenarioExecution Deserialize(string content)
        {
            return JsonConvert.DeserializeObject<AtsScenarioExecution>(content);
        }

        /// <summary>
        /// Returns null when no input JSON exists in the working directory.
        /// </summary>
        public static AtsScenarioExecution LoadFromWorkingDirectory(string workingDirectory)
        {
            var jobInputFilePath = Path.Combine(workingDirectory, JobInputFileName);
            if (!File.Exists(jobInputFilePath))
            {
                return null;
            }
            return Deserialize(File.ReadAllText(jobInputFilePath));
        }

        public void Execute(string textLogDestinationPath)
        {
            // No step here catches exceptions, so a failed login, copy or web call ends Execute
            // before the result JSON is written.
            var result = new AtsScenarioExecutionResult
            {
                ToolType = ToolType,
                CadId = CadId,
                ElVersion = ElVersion
            };
            var client = new AtsWebClient(AtsUrl);
            client.Login(AtsLoginName, AtsPassword);
            // Built from the original JobLotId, before any lot is registered; e.g. working
            // directory "C:\jobs\run7" with JobLotId 0 gives the folder "run7_0".
            var directoryName = string.Format("{0}_{1}", Path.GetFileName(WorkingDirectory), JobLotId);

            // The input file name always comes first in the upload list, and all names are
            // relative to the input file's directory.
            var files = new List<string>
            {
                Path.GetFileName(InputFilePath)
            };

            var dir = Path.GetDirectoryName(InputFilePath);
            foreach (var file in Directory.GetFiles(dir))
            {
                if (file.Equals(InputFilePath, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                
                var name = Path.GetFileName(file);
                
                // A checkout file lying beside the input is left out of the upload.
                if (name.Equals(CheckoutInfo.FileName, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                
                files.Add(name);
            }

            Directory.CreateDirectory(Path.Combine(AtsUploadFileServerPath, directoryName));
            foreach (var file in files)
            {
                // Files already in the upload folder are overwritten.
                File.Copy(Path.Combine(dir, file), Path.Combine(AtsUploadFileServerPath, directoryName, file), true);
            }

            var jobLotId = JobLotId;

            // A JobLotId of 0 means no lot was assigned, so a new one is registered from
            // JobLotIdTemplateId.
            if (jobLotId == 0)
            {
                jobLotId = client.RegisterJobLot(JobLotIdTemplateId, null, null).Id;
            }

            // Only the first job returned by EntryJob is tracked.
            var job = client.EntryJob(jobLotId, ScenarioId, AtsUploadFileServerId, directoryName, files, null)[0];
            JobLotId = jobLotId;
            JobId = job.Id;
            // Because the ids are saved before the wait, the stored input JSON already names the
            // lot and the job while the job is still running.
            File.WriteAllText(Path.Combine(WorkingDirectory, JobInputFileName), Serialize());

            if (client.WaitUntilJobEnd(job.Id).IsSucceeded)
            {
                // ジョブが成功したのでローカルに作成したディレクトリにコピーしていく
                // ファイルサーバにアップロードされたジョブ結果ファイルのパスを取得し、
                // ファイルが存在するならダウンロードする。
                var resultFileName = client.DownloadJobResult(job.Id, directoryName, null);
                // The name returned by DownloadJobResult is treated as a path relative to the
                // upload server root.
                var resultFilePath = Path.Combine(AtsUploadFileServerPath, resultFileName);

                if (File.Exists(resultFilePath))
                {
                    Directory.CreateDirectory(OutputDirectoryPath);

                    var destination = Path.Combine(OutputDirectoryPath, Path.GetFileName(resultFilePath));

                    // Every file in the result file's folder is copied, not just the result file;
                    // destination is where the result file itself ends up.
                    foreach (var file in Directory.GetFiles(Path.GetDirectoryName(resultFilePath)))
                    {
                        File.Copy(file, Path.Combine(OutputDirectoryPath, Path.GetFileName(file)), true);
                    }

                    result.ResultFilePath = destination;
                    var checkoutInfo = Path.Combine(OutputDirectoryPath, CheckoutInfo.FileName);

                    {
                        var testmakerInfo = new CheckoutInfo { JobLotId = jobLotId };
                        File.WriteAllText(checkoutInfo, Newtonsoft.Json.JsonConvert.SerializeObject(testmakerInfo, Formatting.Indented));
                    }
                }
                // Success reflects only the job outcome; it is set even when no result file was
                // found and nothing was copied.
                result.Succeeded = true;
            }
            else
            {
                result.Succeeded = false;
            }
            if (WorkingDirectory != null)
            {
                File.WriteAllText(Path.Combine(WorkingDirectory, ResultFileName), JsonConvert.SerializeObject(result));
            }
        }

        public class CheckoutInfo
        {
            /// <summary>
            /// The same name is used to skip this file when uploading and to write it into the
            /// output directory.
            /// </summary>
            public static string FileName = "checkout_info.json";
            public int JobLotId { get; set; }
        }
    }
}
