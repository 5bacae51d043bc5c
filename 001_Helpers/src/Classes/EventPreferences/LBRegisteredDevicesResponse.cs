/*
 * Models the registered-devices reply as Json.NET types, with every member bound to an explicit
 * snake_case key. The response holds a success flag, the activated-machine count and a list of
 * devices. Each device may list several screens.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Helpers.Classes.EventPreferences
{
    /// <summary>
    /// Gives one screen's logical and physical pixel sizes and its display scale. For example, a
    /// logical 1000 at scale 2 pairs with a physical 2000 when the data is consistent, though
    /// nothing here checks that.
    /// </summary>
    public class LBDeviceScreen
    {
        [JsonProperty("logical_width")]
        public int LogicalWidth { get; set; }
        [JsonProperty("logical_height")]
        public int LogicalHeight { get; set; }
        [JsonProperty("display_scale")]
        public double DisplayScale { get; set; }
        [JsonProperty("physical_width")]
        public int PhysicalWidth { get; set; }
        [JsonProperty("physical_height")]
        public int PhysicalHeight { get; set; }
    }

    /// <summary>
    /// Holds one registered device. Its dates stay as raw strings and are not parsed here.
    /// </summary>
    public class LBRegisteredDevice
    {
        [JsonProperty("machine_name")]
        public string MachineName { get; set; }
        [JsonProperty("device_id")]
        public string DeviceId { get; set; }
        [JsonProperty("date_updated")]
        public string DateUpdated { get; set; }
        [JsonProperty("date_created")]
        public string DateCreated { get; set; }
        [JsonProperty("device_model")]
        public string DeviceModel { get; set; }
        [JsonProperty("device_type")]
        public string DeviceType { get; set; }
        /// <summary>
        /// Size and scale are nullable, so a device reported without them keeps null rather than 0.
        /// </summary>
        [JsonProperty("width")]
        public int? Width { get; set; }
        [JsonProperty("height")]
        public int? Height { get; set; }
        [JsonProperty("display_scale")]
        public double? DisplayScale { get; set; }
        [JsonProperty("device_category")]
        public string DeviceCategory { get; set; }
        [JsonProperty("device_model_name")]
        public string DeviceModelName { get; set; }
        [JsonProperty("device_os")]
        public string DeviceOs { get; set; }
        /// <summary>
        /// Nothing here creates the list, so it stays null when the JSON has no "screens" key.
        /// </summary>
        [JsonProperty("screens")]
        public List<LBDeviceScreen> Screens { get; set; }
    }

    /// <summary>
    /// Top-level reply. Devices may be null if the key is missing.
    /// </summary>
    public class LBRegisteredDevicesResponse
    {
        [JsonProperty("success")]
        public bool Success { get; set; }
        [JsonProperty("devices")]
        public List<LBRegisteredDevice> Devices { get; set; }
        [JsonProperty("num_activated_machines")]
        public int NumActivatedMachines { get; set; }
    }
}
