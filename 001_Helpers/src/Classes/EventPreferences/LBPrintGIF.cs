/*
 * Holds settings for a print session that can also produce a GIF. Layouts lists the layout
 * entries, and the timings are strings that are not parsed here.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Helpers.Classes.EventPreferences
{
    public class LBPrintGIF
    {
        /// <summary>
        /// Layouts is a public field, not a property. Json.NET still serializes public fields by
        /// default, and the constructor starts it empty.
        /// </summary>
        public List<string> Layouts;

        public LBPrintGIF()
        {
            this.Layouts = new List<string>();
        }

        public string TimeBeforeFirstPhoto { get; set; }

        public string TimeBeforeOtherPhoto { get; set; }

        public string TimeDisplayEachPhoto { get; set; }

        [JsonProperty("generate_gif")]
        public bool IsGenerateGifEnabled { get; set; }
    }
}
