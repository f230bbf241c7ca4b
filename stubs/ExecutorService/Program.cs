// Stand-in for the executor service, the maker's translator runner that ExecutorServiceProxy starts through
// run_executor_service.bat and talks to over the named pipe given as its first argument. The CAD translators it runs
// can't be had: each step of a job hands its input file on unchanged as its output.
// Protocol (from ExecutorServiceProxy, ExecutorServiceRequest and NamedPipeConnector): a client connects, writes one JSON
// request {"method":..., "payload":{"type":..., "input":...}} and, for Convert, reads the answer until the pipe closes:
// "Succeeded" when the job ran (its result JSON, at the job input's OutputResultPath, tells how it went), else the reason.
// Terminate ends the service.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ExecutorService
{
    class Program
    {
        static int Main(string[] args)
        {
            // One pipe for the service's life, disconnected after each request, so that no client is left
            // waiting on a pipe that is being closed.
            using (var pipe = new NamedPipeServerStream(args[0], PipeDirection.InOut))
            {
                while (true)
                {
                    pipe.WaitForConnection();
                    var request = new JsonSerializer().Deserialize<JObject>(new JsonTextReader(new StreamReader(pipe)));
                    Console.WriteLine("{0} {1}", DateTime.Now, request.ToString(Formatting.None));
                    if ((string)request["method"] == "Terminate")
                    {
                        return 0;
                    }
                    string answer;
                    try
                    {
                        answer = (string)request["method"] == "Convert"
                            ? Convert((string)request["payload"]["type"], (string)request["payload"]["input"])
                            : "Unknown method: " + request["method"];
                    }
                    catch (Exception ex)
                    {
                        answer = ex.Message;
                    }
                    var writer = new StreamWriter(pipe);
                    writer.Write(answer);
                    writer.Flush();
                    pipe.Disconnect();
                }
            }
        }

        /// <summary>
        /// Runs the job whose input JSON (a serialized CadToCadTranslation or ScriptExecution) is at inputPath.
        /// </summary>
        static string Convert(string type, string inputPath)
        {
            var job = JObject.Parse(File.ReadAllText(inputPath));
            var steps = new List<JToken>();
            string output;
            if (type == "cad2cad")
            {
                steps.AddRange(new[] { job["WriterComponent"], job["DekComponent"], job["ReaderComponent"] }
                    .Where(component => component != null && component.Type == JTokenType.Object && !string.IsNullOrEmpty((string)component["ServiceId"])));
                output = (string)job["OutputFilePath"];
            }
            else if (type == "run_scenario")
            {
                steps.Add(new JObject { ["ServiceId"] = Path.GetFileNameWithoutExtension((string)job["ScriptPath"]), ["Script"] = job["ScriptPath"] });
                output = (string)job["OutputFilePath"] ?? Path.Combine((string)job["OutputDirectoryPath"], Path.GetFileName((string)job["InputFilePath"]));
            }
            else
            {
                return "Unknown command: " + type;
            }

            var workingDirectory = (string)job["WorkingDirectory"];
            var current = (string)job["InputFilePath"];
            var errorCodes = new JArray();
            for (var i = 0; i < steps.Count; i++)
            {
                var serviceId = (string)steps[i]["ServiceId"];
                var stepDirectory = Path.Combine(workingDirectory, string.Format("{0}_{1}", i + 1, serviceId));
                var stepOutput = i == steps.Count - 1 ? output : Path.Combine(stepDirectory, Path.GetFileNameWithoutExtension(current) + ".enf");
                var script = (string)steps[i]["Script"];
                var rc = File.Exists(current) && (type == "cad2cad" || File.Exists(script)) ? 0 : 1;
                Directory.CreateDirectory(stepDirectory);
                if (rc == 0)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(stepOutput)));
                    File.Copy(current, stepOutput, true);
                }
                var log = new List<string> { string.Format("[{0}] {1} -> {2}", serviceId, current, stepOutput) };
                if (script != null)
                {
                    log.Add("scenario: " + script);
                }
                var parameterSet = steps[i]["ParameterSet"];
                if (parameterSet != null && parameterSet.Type == JTokenType.Object)
                {
                    log.Add(string.Format("[{0}]", parameterSet["ParameterSection"]));
                    log.AddRange(parameterSet["ParameterList"].Select(p => string.Format("{0}={1}", p["Key"], p["Value"])));
                }
                log.Add(string.Format("rc={0}", rc));
                File.WriteAllLines(Path.Combine(stepDirectory, "elybatch.log"), log);
                errorCodes.Add(new JObject { ["service"] = serviceId, ["rc"] = rc });
                if (rc != 0)
                {
                    break;
                }
                current = stepOutput;
            }

            // a job whose output was never written (no service reads its input) has failed
            var written = File.Exists(output);
            var succeeded = written && errorCodes.All(code => (int)code["rc"] == 0);
            var result = new JObject { ["succeeded"] = succeeded, ["error_code_list"] = errorCodes, ["error_reason"] = written ? null : "No output was written: " + output };
            if (type == "cad2cad")
            {
                result["output_top_file_path"] = succeeded ? output : null;
            }
            else
            {
                result["output_file_path"] = new JArray(succeeded ? new[] { output } : new string[0]);
            }
            File.WriteAllText((string)job["OutputResultPath"], result.ToString());
            return "Succeeded";
        }
    }
}
