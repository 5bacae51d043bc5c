/*
 * Holds sharing settings for one channel, with the flag stored under the JSON key "enabled".
 * DefaultSettings nests the same type, and nothing here creates it, so it stays null unless set or
 * supplied in JSON.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences
{
    public class LBInstagram
    {
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        public string UiLabel { get; set; }

        public string Body { get; set; }

        public string Subject { get; set; }

        public LBInstagram DefaultSettings { get; set; }
    }
}
