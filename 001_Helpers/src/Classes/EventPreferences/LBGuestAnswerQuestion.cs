/*
 * Holds a guest question with its type and answer choices. Unlike LBQuestion, it has no required
 * flag. The constructor starts the choice list empty.
 */
using System;
using System.Collections.Generic;

namespace Helpers.Classes.EventPreferences
{
    public class LBGuestAnswerQuestion
    {
        public string Type { get; set; }

        public string Question { get; set; }

        public List<string> AnswerChoices { get; set; }

        public LBGuestAnswerQuestion()
        {
            this.AnswerChoices = new List<string>();
        }
    }
}
