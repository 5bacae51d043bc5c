/*
 * Holds GIF capture settings as a Json.NET model. Timings, frame delay, photo count and size are
 * kept as strings and are not parsed here. Two flags and the size use explicit JSON names. The
 * constructor starts OverlayImages as an empty list, so a new instance can be added to without a
 * null check.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Helpers.Classes.EventPreferences
{
    public class LBGIF
    {
        public string TimeBeforeFirstPhoto { get; set; }

        public string FrameDelay { get; set; }

        public string PhotosNumber { get; set; }

        [JsonProperty("reverse")]
        public bool IsReverse { get; set; }

        public List<string> OverlayImages { get; set; }

        public string TimeBeforeOtherPhoto { get; set; }

        public string TimeDisplayEachPhoto { get; set; }

        [JsonProperty("square_gif")]
        public bool IsSquareGif { get; set; }

        [JsonProperty("gif_size")]
        public string GifSize { get; set; }

        public LBGIF()
        {
            this.OverlayImages = new List<string>();
        }
    }
}
