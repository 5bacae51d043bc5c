/*
 * Holds green-screen (chroma key) settings as a Json.NET model. Flag properties are renamed to
 * short JSON keys such as "enable" and "autoCycle". Color, sensitivity, smoothness and the
 * selected index are kept as strings that are not parsed here. The constructor starts all three
 * lists empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Helpers.Classes.EventPreferences
{
    public class LBGreenScreen
    {
        [JsonProperty("enable")]
        public bool IsEnabled { get; set; }

        public string ColorToReplace { get; set; }

        [JsonProperty("autoCycle")]
        public bool IsAutoCycle { get; set; }

        public string Smoothness { get; set; }

        public string Sensitivity { get; set; }

        [JsonProperty("useAIBackgroundProcess")]
        public bool IsAIBackgroundProcess { get; set; }

        public List<string> BackgroundImages { get; set; }

        public List<string> OverlayImages { get; set; }

        public List<LBGreenScreenPhotoConfig> PhotoConfigs { get; set; }

        public string SelectedBackgroundIndex { get; set; }

        /// <summary>
        /// Each no-flash field mirrors a main setting (ColorToReplace, Sensitivity, Smoothness).
        /// These fields are separate values, and nothing here copies between them.
        /// </summary>
        public bool IsAutoModeEnabled { get; set; }
        public bool IsNoFlashAutoModeEnabled { get; set; }
        public string NoFlashColorToReplace { get; set; }
        public string NoFlashSensitivity { get; set; }
        public string NoFlashSmoothness { get; set; }

        /// <summary>
        /// The lists start empty, so the background, overlay and placement collections are non-null
        /// on a new instance.
        /// </summary>
        public LBGreenScreen()
        {
            this.BackgroundImages = new List<string>();
            this.OverlayImages = new List<string>();
            this.PhotoConfigs = new List<LBGreenScreenPhotoConfig>();
        }
    }
}
