/*
 * Holds one survey question with its type, text, answer choices and a required flag stored as
 * "required". The constructor starts the choice list empty.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Helpers.Classes.EventPreferences
{
    public class LBQuestion
    {
        public LBQuestion()
        {
            this.AnswerChoices = new List<string>();
        }

        [JsonProperty("required")]
        public bool IsRequired { get; set; }

        public string Type { get; set; }

        public string Question { get; set; }

        public List<string> AnswerChoices { get; set; }
    }
}
