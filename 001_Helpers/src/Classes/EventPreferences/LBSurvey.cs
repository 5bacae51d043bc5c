/*
 * Holds a survey: an "enabled" flag, the navigation button texts and an ordered list of questions.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Helpers.Classes.EventPreferences
{
    public class LBSurvey
    {
        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }

        public string NextButton { get; set; }

        public string PreviousButton { get; set; }

        public string FinishButton { get; set; }

        public List<LBQuestion> Questions { get; set; }

        /// <summary>
        /// Questions start empty, so a new survey can be added to without a null check.
        /// </summary>
        public LBSurvey()
        {
            this.Questions = new List<LBQuestion>();
        }
    }
}
