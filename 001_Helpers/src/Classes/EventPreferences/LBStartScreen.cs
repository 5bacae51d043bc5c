/*
 * Holds start-screen settings: live view, fill, text and browse-button flags, title position and
 * the theme template. The constructor creates the template and turns live view during countdown
 * on.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences
{
    public class LBStartScreen
    {
        public bool ShowLiveViewOnStartScreen { get; set; }

        public bool FillStartScreen { get; set; }

        [JsonProperty("hideTextOnScreen")]
        public bool IsHideTextOnScreenEnabled { get; set; }

        [JsonProperty("displayBrowseButton")]
        public bool IsDisplayBrowseButtonEnabled { get; set; }

        public string TitleBackgroundViewX { get; set; }

        public string TitleBackgroundViewY { get; set; }

        public LBThemeTemplate ThemeTemplate { get; set; }

        /// <summary>
        /// Nullable, so an absent setting stays null rather than false.
        /// </summary>
        public bool? AreWelcomeScreenBoothIconsEnabled { get; set; }

        public bool IsLiveViewDuringCountdownEnabled { get; set; }

        /// <summary>
        /// Live view during countdown defaults to true. Json.NET sets properties after this runs,
        /// so the default applies only when the JSON omits the key.
        /// </summary>
        public LBStartScreen()
        {
            this.ThemeTemplate = new LBThemeTemplate();
            this.IsLiveViewDuringCountdownEnabled = true;
        }
    }
}
