/*
 * Identifies the device a preferences record targets, with its size, name and kind.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences
{
    public class LBTargetDevice
    {
        public string DeviceId { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public string Name { get; set; }
        public string DeviceKind { get; set; }

        /// <summary>
        /// The picked screen's physical size is runtime-only. JsonIgnore keeps it out of the JSON,
        /// so it is 0 after deserialization.
        /// </summary>
        [JsonIgnore]
        public int PickedScreenPhysicalWidth { get; set; }

        [JsonIgnore]
        public int PickedScreenPhysicalHeight { get; set; }
    }
}
