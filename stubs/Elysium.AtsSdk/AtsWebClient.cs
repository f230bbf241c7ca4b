// Stand-in for the client SDK of the ATS server (Elysium.AtsSdk), which runs test jobs on other machines and can't be had.
// Only the members AtsScenarioExecution calls. The server is played by a folder on this machine: the URL is the file URL
// of the server's upload share (the folder the job names as AtsUploadFileServerPath). Its records of job lots and jobs are
// kept in the share's "ats_server" folder; an entered job runs at once and makes its result folder "<directory>_result"
// from the uploaded files. Sign-in is not rebuilt.
using System;
using System.Collections.Generic;
using System.IO;

namespace Elysium.AtsSdk.Model
{
    public class AtsWebClient
    {
        private readonly string _sharePath;

        public AtsWebClient(string url)
        {
            var uri = new Uri(url);
            if (!uri.IsFile || uri.IsUnc)
            {
                throw new NotSupportedException(string.Format("The ATS stand-in serves only a folder on this machine (file URL): {0}", url));
            }
            _sharePath = uri.LocalPath;
        }

        public void Login(string loginName, string password)
        {
            if (!Directory.Exists(_sharePath))
            {
                throw new DirectoryNotFoundException(string.Format("ATS server not found: {0}", _sharePath));
            }
        }

        public JobLot RegisterJobLot(int templateId, string name, string comment)
        {
            return new JobLot { Id = AddRecord("joblots", string.Format("template={0}", templateId)) };
        }

        /// <summary>
        /// Enters one job that runs the scenario on the files uploaded to the share's directory, and runs it.
        /// </summary>
        public List<AtsJob> EntryJob(int jobLotId, int? scenarioId, int fileServerId, string directoryName, List<string> files, string comment)
        {
            var uploadDirectory = Path.Combine(_sharePath, directoryName);
            var resultDirectory = uploadDirectory + "_result";
            var log = new List<string> { string.Format("job lot {0}, scenario {1}, file server {2}", jobLotId, scenarioId, fileServerId) };
            var succeeded = files.Count > 0;
            Directory.CreateDirectory(resultDirectory);
            foreach (var file in files)
            {
                var source = Path.Combine(uploadDirectory, file);
                succeeded &= File.Exists(source);
                log.Add(string.Format("{0}: {1}", file, File.Exists(source) ? "done" : "not found"));
                if (File.Exists(source))
                {
                    File.Copy(source, Path.Combine(resultDirectory, file), true);
                }
            }
            File.WriteAllLines(Path.Combine(resultDirectory, "ats_job.log"), log);
            var result = files.Count > 0 ? Path.Combine(directoryName + "_result", files[0]) : "";
            var id = AddRecord("jobs", (succeeded ? "succeeded" : "failed") + Environment.NewLine + result);
            return new List<AtsJob> { new AtsJob { Id = id, IsSucceeded = succeeded } };
        }

        public AtsJob WaitUntilJobEnd(int jobId)
        {
            return new AtsJob { Id = jobId, IsSucceeded = ReadRecord("jobs", jobId)[0] == "succeeded" };
        }

        /// <summary>
        /// Returns the path of the job's result file, relative to the share.
        /// </summary>
        public string DownloadJobResult(int jobId, string directoryName, string destination)
        {
            return ReadRecord("jobs", jobId)[1];
        }

        private int AddRecord(string kind, string content)
        {
            var directory = Path.Combine(_sharePath, "ats_server", kind);
            Directory.CreateDirectory(directory);
            var id = Directory.GetFiles(directory).Length + 1;
            File.WriteAllText(Path.Combine(directory, id.ToString()), content);
            return id;
        }

        private string[] ReadRecord(string kind, int id)
        {
            return File.ReadAllLines(Path.Combine(_sharePath, "ats_server", kind, id.ToString()));
        }
    }

    public class JobLot
    {
        public int Id { get; set; }
    }

    public class AtsJob
    {
        public int Id { get; set; }
        public bool IsSucceeded { get; set; }
    }
}
