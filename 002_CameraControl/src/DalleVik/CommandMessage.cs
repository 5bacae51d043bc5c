/*
 * Holds a JSON command request in which some values can arrive under alternate keys. The Effective
 * properties pick one value from each group, so callers read a single command name, camera id and
 * path. These derived properties are marked JsonIgnore, so they are left out of serialization.
 */
using System.Text.Json.Serialization;

namespace DalleVik
{
    public class CommandMessage
    {
        [JsonPropertyName("command")]
        public string command { get; set; }

        [JsonPropertyName("cmd")]
        public string cmd { get; set; }

        [JsonPropertyName("camera_id")]
        public string camera_id { get; set; }

        [JsonPropertyName("id")]
        public string id { get; set; }

        [JsonPropertyName("output_path")]
        public string output_path { get; set; }

        [JsonPropertyName("path")]
        public string path { get; set; }

        [JsonPropertyName("folder")]
        public string folder { get; set; }

        // Property endpoints
        [JsonPropertyName("property")]
        public string property { get; set; }

        [JsonPropertyName("prop")]
        public string prop { get; set; }

        [JsonPropertyName("value")]
        public string value { get; set; }

        // Autofocus options
        [JsonPropertyName("no_af")]
        public bool? no_af { get; set; }

        // A/V priority control
        [JsonPropertyName("index")]
        public int? index { get; set; }

        // Backlight level control
        [JsonPropertyName("level")]
        public int? level { get; set; }

        // Optional request tracking
        [JsonPropertyName("timeout_ms")]
        public int? timeout_ms { get; set; }

        [JsonPropertyName("request_id")]
        public string request_id { get; set; }

        [JsonIgnore]
        public string EffectiveCommand
        {
            get
            {
                // A non-blank cmd wins over command. If both are null, the result is an empty
                // string rather than null. For example, cmd "  " with command " snap " gives
                // "snap".
                var c = string.IsNullOrWhiteSpace(cmd) ? (command ?? string.Empty) : cmd;
                return c.Trim();
            }
        }

        [JsonIgnore]
        public string EffectiveCameraId => string.IsNullOrWhiteSpace(camera_id) ? id : camera_id;

        /// <summary>
        /// The order is output_path, then path, then folder. For example, output_path "" and path
        /// null gives folder's value.
        /// </summary>
        [JsonIgnore]
        public string EffectivePath => string.IsNullOrWhiteSpace(output_path) ? (string.IsNullOrWhiteSpace(path) ? folder : path) : output_path;
    }
}
