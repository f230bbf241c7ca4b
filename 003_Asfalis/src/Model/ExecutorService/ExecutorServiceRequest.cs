/*
 * Builds the JSON strings sent to the executor service, shaped as
 * {"method":…,"payload":{"type":…,"input":…}}. Callers use only the two static factory methods,
 * which return the serialized text rather than the object.
 */
using Asfalis.Properties;
using Newtonsoft.Json;

namespace Asfalis.Model.ExecutorService
{
    class ExecutorServiceRequest
    {
        private enum MethodType
        {
            Convert,
            Terminate
        }

        [JsonProperty("method")]
        public string Method { get; set; }

        [JsonProperty("payload")]
        public PayloadInfo Payload { get; set; }

        private ExecutorServiceRequest(MethodType method, string type, string input)
        {
            // The enum member name becomes the wire value, "Convert" or "Terminate", so renaming a
            // member changes the protocol.
            Method = method.ToString();
            Payload = new PayloadInfo(type, input);
        }

        public static string ConvertRequest(string type, string input)
        {
            return new ExecutorServiceRequest(MethodType.Convert, type, input).ToString();
        }

        public static string TerminateRequest()
        {
            // Under Newtonsoft's default settings the payload is still emitted, with null type and
            // input.
            return new ExecutorServiceRequest(MethodType.Terminate, null, null).ToString();
        }

        public override string ToString()
        {
            // Serializes only the public [JsonProperty] members, so the private enum does not
            // appear on its own.
            return JsonConvert.SerializeObject(this);
        }

        public class PayloadInfo
        {
            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("input")]
            public string Input { get; set; }

            public PayloadInfo(string type, string input)
            {
                Type = type;
                Input = input;
            }
        }
    }
}
