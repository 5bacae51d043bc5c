/*
 * Holds an event-preferences record's identity, ownership and timestamps as a Json.NET model; only
 * a few members carry explicit snake_case JSON names. The UpdatedAt setter also fills
 * UpdatedAtLocalDateTime, which is not serialized, so the local time is rebuilt from the string on
 * each deserialization. IsFromThisDevice compares DeviceID with DeviceId.Value(), and
 * TargetDeviceName turns a missing device or name into an empty string.
 */
using Newtonsoft.Json;
using System;

namespace Helpers.Classes.EventPreferences
{
    public class LBEventPreferencesBasicInfo
    {
        private string _updatedAt;

        [JsonIgnore]
        public bool IsFromThisDevice => this.DeviceID == DeviceId.Value();

        public string Name { get; set; }

        [JsonProperty("created_at")]
        public string CreatedAt { get; set; }

        [JsonProperty("updated_at")]
        public string UpdatedAt { get {
                return this._updatedAt;            
            }
            set
            {
                this._updatedAt = value;
                // A null or empty value falls back to the current local time, so every set assigns
                // UpdatedAtLocalDateTime.
                if (string.IsNullOrEmpty(this._updatedAt))
                {
                    this.UpdatedAtLocalDateTime = DateTime.Now;
                    return;
                }
                try
                {
                    // The string is parsed with the current culture and converted to UTC, then
                    // shifted to the machine's zone. For example, 12:00 at +02:00 becomes 10:00
                    // UTC, then local time.
                    DateTimeOffset parsedDate = DateTimeOffset.Parse(this.UpdatedAt, null, System.Globalization.DateTimeStyles.AdjustToUniversal);
                    this.UpdatedAtLocalDateTime = parsedDate.LocalDateTime;
                }
                catch (Exception)
                {
                    this.UpdatedAtLocalDateTime = DateTime.Now;
                }
            }
        }

        public string App { get; set; }

        public string LastUpdatedApp { get; set; }

        public string Version { get; set; }

        [JsonProperty("device_id")]
        public string DeviceID { get; set; }

        public string ExperienceType { get; set; }

        public LBTargetDevice TargetDevice { get; set; }

        [JsonIgnore]
        public DateTime UpdatedAtLocalDateTime { get; set; }

        [JsonIgnore]
        public string TargetDeviceName { get {
                if (this.TargetDevice == null || string.IsNullOrEmpty(this.TargetDevice.Name))
                {
                    return string.Empty;
                }
                return this.TargetDevice.Name;
            }
        }
    }
}
