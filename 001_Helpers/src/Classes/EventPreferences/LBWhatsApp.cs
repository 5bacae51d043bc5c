/*
 * WhatsApp sharing settings; DefaultSettings holds another instance of this same type, so the data
 * can nest.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences;

public class LBWhatsApp
{
    [JsonProperty("enabled")]
    public bool IsEnabled { get; set; }

    public string CountryCode { get; set; }

    public string Message { get; set; }

    public string EnterPhoneNumberText { get; set; }

    public string QrCodeHeaderText { get; set; }

    public LBWhatsApp DefaultSettings { get; set; }
}
