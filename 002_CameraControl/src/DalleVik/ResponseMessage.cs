/*
 * Shapes a JSON reply to a command. A new instance already reads as a successful response, with
 * type "response" and empty command names, so callers set only what differs.
 */
using System.Text.Json.Serialization;

namespace DalleVik
{
    public class ResponseMessage
    {
        [JsonPropertyName("type")]
        public string type { get; set; } = "response";

        [JsonPropertyName("command")]
        public string command { get; set; } = string.Empty;

        [JsonPropertyName("cmd")]
        public string cmd { get; set; } = string.Empty;

        [JsonPropertyName("success")]
        public bool success { get; set; } = true;

        [JsonPropertyName("request_id")]
        public string request_id { get; set; }

        /// <summary>
        /// Typed as object, so the runtime type of the assigned value decides how it serializes.
        /// </summary>
        [JsonPropertyName("data")]
        public object data { get; set; }

        [JsonPropertyName("error")]
        public string error { get; set; }

        [JsonPropertyName("path")]
        public string path { get; set; }

        [JsonPropertyName("stream_url")]
        public string stream_url { get; set; }
    }
}
