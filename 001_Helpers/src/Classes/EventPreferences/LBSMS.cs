/*
 * Holds text-message sharing settings: an "enabled" flag, country code, message body and the
 * header and button texts.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences
{
    public class LBSMS
    {
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        public string CountryCode { get; set; }

        public string Message { get; set; }

        public string HeaderLabel { get; set; }

        public string SendSMSButton { get; set; }
    }
}
