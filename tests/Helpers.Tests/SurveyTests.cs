using System;
using System.Collections.Generic;
using System.Linq;
using Helpers.Classes;
using Helpers.Survey;
using Newtonsoft.Json;
using Xunit;

namespace Helpers.Tests
{
    /// <summary>
    /// Survey questions as event settings store them: saved to a file and read back through
    /// Settings, and the stored question-type names.
    /// </summary>
    public class SurveyTests
    {
        [Fact]
        public void SurveyQuestionsSurviveASaveAndLoadAsEventSettingsDoIt()
        {
            var choice = new SurveyQuestion { Question = "Favourite colour?", QuestionType = QuestionType.MultipleChoice, Required = true, Position = 1 };
            choice.Answers.Clear();
            choice.Answers.Add(new AnswerItem { Title = "Red", IsSelected = true });
            choice.Answers.Add(new AnswerItem { Title = "Blue" });
            var email = new SurveyQuestion { Question = "Your email", QuestionType = QuestionType.Email, Position = 2 };
            var questions = new AsyncObservableCollection<SurveyQuestion> { choice, email };

            // Event settings are written with default Json.NET settings and read back with Replace.
            // (Settings itself needs WPF to be built, so its list is round-tripped on its own here.)
            var json = JsonConvert.SerializeObject(questions);
            var loaded = JsonConvert.DeserializeObject<AsyncObservableCollection<SurveyQuestion>>(json,
                new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });

            Assert.DoesNotContain("IsSelected", json);
            Assert.Equal(2, loaded.Count);
            Assert.Equal((QuestionType.MultipleChoice, "Favourite colour?", true, 1), (loaded[0].QuestionType, loaded[0].Question, loaded[0].Required, loaded[0].Position));
            // The saved answers replace the blank one a new question starts with; selection is per guest.
            Assert.Equal(new[] { "Red", "Blue" }, loaded[0].Answers.Select(a => a.Title));
            Assert.All(loaded[0].Answers, a => Assert.False(a.IsSelected));
            Assert.Equal(QuestionType.Email, loaded[1].QuestionType);
            Assert.Equal(new[] { "" }, loaded[1].Answers.Select(a => a.Title));
            Assert.Equal("Question 2", loaded[1].TitleInSettings);
        }

        [Theory]
        [InlineData(Settings.SurveyQuestionTypeLongAnswer, QuestionType.LongAnswer)]
        [InlineData(Settings.SurveyQuestionTypeMultipleChoice, QuestionType.MultipleChoice)]
        [InlineData(Settings.SurveyQuestionTypeEmail, QuestionType.Email)]
        [InlineData("Email Address", QuestionType.Email)]
        [InlineData(Settings.SurveyQuestionTypePhone, QuestionType.Phone)]
        [InlineData("Phone Number", QuestionType.Phone)]
        [InlineData("Dropdown", QuestionType.ShortAnswer)]
        public void StoredQuestionTypeNamesParseToTheirType(string name, QuestionType expected)
        {
            Assert.Equal(expected, Settings.ParseSurveyQuestionType(name));
        }

        [Theory]
        [InlineData(3, true)]
        [InlineData(0, false)]
        public void TitleInSettingsFollowsThePosition(int position, bool notified)
        {
            var question = new SurveyQuestion();
            var changed = new List<string>();
            question.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

            question.Position = position;

            Assert.Equal("Question " + position, question.TitleInSettings);
            Assert.Equal(notified, changed.Contains(nameof(SurveyQuestion.TitleInSettings)));
        }
    }
}
