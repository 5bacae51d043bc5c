/*
 * Groups the guest-facing screen settings: theme, screen size, colors, background image, start
 * screen, sharing template and label texts. Size and colors are strings that are not parsed here.
 * The constructor creates the start screen and labels, so both nested objects exist on a new
 * instance.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences
{
    public class LBGuestUserInterface
    {
        public string ThemePath { get; set; }

        public string ScreenWidth { get; set; }

        public string ScreenHeight { get; set; }

        public string PrimaryColor { get; set; }

        public string BackgroundColor { get; set; }

        public string BackgroundImage { get; set; }

        [JsonProperty("backGroundImageEnabled")]
        public bool IsBackgroundImageEnabled { get; set; }

        public LBStartScreen StartScreen { get; set; }

        public string SharingScreenTemplateId { get; set; }

        public string SayCheeseImage { get; set; }

        public LBLabels Labels { get; set; }

        /// <summary>
        /// Creating these nested objects lets callers set start-screen or label values without a
        /// null check first.
        /// </summary>
        public LBGuestUserInterface()
        {
            this.StartScreen = new LBStartScreen();
            this.Labels = new LBLabels();
        }
    }
}
