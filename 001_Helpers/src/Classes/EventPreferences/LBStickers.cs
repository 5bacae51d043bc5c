/*
 * Holds sticker settings: an "enabled" flag, a style chosen from the two constants and a list of
 * custom stickers. The constructor selects the default style and starts the list empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Helpers.Classes.EventPreferences
{
    public class LBStickers
    {
        public const string StyleDefault = "Default";
        public const string StyleCustom = "Custom";

        public LBStickers()
        {
            this.SelectedStyle = StyleDefault;
            this.CustomStickers = new List<string>();
        }

        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        public string SelectedStyle { get; set; }

        public List<string> CustomStickers { get; set; }

        /// <summary>
        /// This property is private, so Json.NET skips it by default and serialization never fills
        /// it.
        /// </summary>
        private LBStickers DefaultSettings { get; set; }
    }
}
