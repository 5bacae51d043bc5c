/*
 * Twitter sharing settings; the flag binds to JSON key twitterEnabled.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences;

public class LBTwitter
{
    [JsonProperty("twitterEnabled")]
    public bool IsTwitterEnabled { get; set; }

    public string TwitterMessage { get; set; }
}
