/*
 * Shapes an event record for JSON. @event starts as an empty string, and every other field stays
 * null unless set.
 */
using System.Text.Json.Serialization;

namespace DalleVik
{
    public class EventMessage
    {
        [JsonPropertyName("event")]
        public string @event { get; set; } = string.Empty;

        [JsonPropertyName("camera_id")]
        public string camera_id { get; set; }

        /// <summary>
        /// Typed as object, so the runtime type of whatever is assigned decides its JSON shape.
        /// </summary>
        [JsonPropertyName("camera")]
        public object camera { get; set; }

        [JsonPropertyName("frame_id")]
        public long? frame_id { get; set; }

        [JsonPropertyName("file_path")]
        public string file_path { get; set; }

        [JsonPropertyName("success")]
        public bool? success { get; set; }

        [JsonPropertyName("message")]
        public string message { get; set; }
    }
}
