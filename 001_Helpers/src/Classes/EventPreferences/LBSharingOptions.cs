/*
 * Holds sharing-screen behavior: the sharing methods offered, the timeout, the retake, skip and
 * done controls, and how buttons are placed and labeled. Several flags use explicit camelCase JSON
 * names.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences
{
    public class LBSharingOptions
    {
        [JsonProperty("airDropEnabled")]
        public bool IsAirDropEnabled { get; set; }

        [JsonProperty("qrCodeEnabled")]
        public bool IsQrCodeEnabled { get; set; }

        /// <summary>
        /// The timeout is a string that is not parsed here, so its unit and format are set by the
        /// code that reads it.
        /// </summary>
        public string SharingScreenTimeOut { get; set; }

        public string MessageOnsharingScreen { get; set; }

        public bool ShowOriginalPhotos { get; set; }

        public bool ShowRetakeOption { get; set; }

        [JsonProperty("cloudSharingEnabled")]
        public bool IsCloudSharingEnabled { get; set; }

        public bool UploadOriginalPhotos { get; set; }

        public string RetakeButtonText { get; set; }

        public bool IsSkipSharingScreenEnabled { get; set; }

        public bool IsDoneButtonHidden { get; set; }

        /// <summary>
        /// ButtonLocation is a plain int, and no allowed values are defined in this class.
        /// </summary>
        public int ButtonLocation { get; set; }

        public bool AreButtonsLabelsVisible { get; set; }
    }
}
