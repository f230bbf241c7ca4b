/*
 * Reads the JSON result file of a scenario run from a working directory into a success flag and
 * error messages; Failed is the inverse of Succeeded.
 */
using Newtonsoft.Json;
using System.IO;
using System.Collections.Generic;

namespace Asfalis.Model
{
    /// <summary>
    /// WebGate向けに独自出力される結果json経由で結果値を受け取るためのクラス。
    /// </summary>
    public class AtsScenarioExecutionResult
    {
        [JsonProperty("succeeded")]
        public bool Succeeded { get; set; }

        [JsonIgnore]
        public bool Failed { get { return !Succeeded; } }

        [JsonProperty("error_message_list")]
        public List<string> ErrorMessageList { get; set; }

        /// <summary>
        /// These carry no JsonProperty, so Json.NET maps them by their property names.
        /// </summary>
        public string ResultFilePath { get; set; }
        public string ToolType { get; set; }
        public string CadId { get; set; }
        public string ElVersion { get; set; }

        /// <summary>
        /// Returns null when the file is missing; read errors and malformed JSON are not caught and
        /// reach the caller.
        /// </summary>
        public static AtsScenarioExecutionResult Deserialize(string jsonPath)
        {
            if (!File.Exists(jsonPath)) {
                return null;
            }
            var text = File.ReadAllText(jsonPath);
            // Load result
            return JsonConvert.DeserializeObject<AtsScenarioExecutionResult>(text);
        }

        public static AtsScenarioExecutionResult LoadResultFromWorkingDirectory(string workingDirectory)
        {
            var resultPath = Path.Combine(workingDirectory, AtsScenarioExecution.ResultFileName);
            return Deserialize(resultPath);
        }
    }
}
