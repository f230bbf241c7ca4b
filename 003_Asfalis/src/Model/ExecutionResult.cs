/*
 * Holds the success flag, error codes and error reason that result JSON files share.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Asfalis.Model
{
    public class ExecutionResult
    {
        [JsonProperty("succeeded")]
        public bool Succeeded { get; set; }

        [JsonProperty("error_code_list")]
        public List<Model.ErrCode> ErrorCodeList { get; set; }

        [JsonProperty("error_reason")]
        public string ErrorReason { get; set; }

        /// <summary>
        /// Example: with codes rc 0 and rc 3, only rc 3 is formatted and returned. When no code is
        /// nonzero or the list is null, ErrorReason is returned, or an empty string if that is
        /// null.
        /// </summary>
        public string ErrorMessage(Func<Model.ErrCode, string> formatter)
        {
            if (Succeeded) return "";

            var messages = ErrorCodeList?.Where(err => err.Rc != 0)
                .Select(err => formatter(err))
                .ToList();
            if (messages != null && messages.Any())
            {
                return string.Join(Environment.NewLine, messages);
            }
            return (ErrorReason ?? "");
        }
    }
}
