/*
 * Virtual attendant switch, chosen style and custom media; the constructor creates Custom so a new
 * instance never holds null there.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences
{
    public class LBVirtualAttendent
    {
        public LBVirtualAttendent()
        {
            Custom = new LBVirtualAttendantCustom();
        }

        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        public string SelectedStyle { get; set; }
        public LBVirtualAttendantCustom Custom { get; set; }
    }
}
