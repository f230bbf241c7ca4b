/*
 * Carries the outcome of a CAD-to-CAD run on top of the shared success and error fields. It is
 * stored as JSON under the job's result file name in the working directory.
 */
using System.IO;
using Newtonsoft.Json;

namespace Asfalis.Model
{
    public class CadToCadTranslationResult : ExecutionResult
    {
        /// <summary>
        /// かならず絶対パスで記録すること。
        /// </summary>
        [JsonProperty("output_top_file_path")]
        public string OutputTopFilePath { get; set; }

        /// <summary>
        /// かならず絶対パスで記録すること。
        /// </summary>
        [JsonProperty("on_memory_reader_input_file_path")]
        public string OnMemoryReaderInputFilePath { get; set; }

        [JsonProperty("is_on_memory_reader_finished")]
        public bool IsOnMemoryReaderFinished { get; set; }

        /// <summary>
        /// Not written to JSON, so both are null after a load.
        /// </summary>
        [JsonIgnore]
        public string StandardOutput { get; set; }

        [JsonIgnore]
        public string StandardError { get; set; }

        public static CadToCadTranslationResult Deserialize(string path)
        {
            // Any failure, from a missing file to malformed JSON, ends in a null result rather
            // than an exception.
            try
            {
                if (File.Exists(path))
                {
                    // FileShare.ReadWrite lets the file be read while another process still holds
                    // it open for writing.
                    using (var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read,
                        FileShare.ReadWrite))
                    using (var streamReader = new StreamReader(fileStream))
                    {
                        return JsonConvert.DeserializeObject<CadToCadTranslationResult>(streamReader.ReadToEnd());
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        public static CadToCadTranslationResult LoadResultFromWorkingDirectory(string workingDirectory)
        {
            var resultPath = Path.Combine(workingDirectory, CadToCadTranslation.ResultFileName);
            return Deserialize(resultPath);
        }
        public void Save(string workingDirectory)
        {
            var jsonPath = Path.Combine(workingDirectory, CadToCadTranslation.ResultFileName);
            // Replaces any existing result file.
            File.WriteAllText(jsonPath, JsonConvert.SerializeObject(this, Formatting.Indented));
        }
    }
}
