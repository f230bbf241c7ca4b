/*
 * Pairs a service name with its return code; ExecutionResult treats any nonzero Rc as an error.
 */
using Newtonsoft.Json;

namespace Asfalis.Model
{
    /// <summary>
    /// 返却用のエラーコードを格納するクラス（エラーコードはクラスで保持しているだけ）
    /// </summary>
    [JsonObject("ErrCode")]
    public class ErrCode
    {
        [JsonProperty("service")]
        public string Service { get; set; }

        [JsonProperty("rc")]
        public int Rc { get; set; }
    }
}
