/*
 * Survey question model in which each question holds its type, text, required flag and a list of
 * answer options, and raises property-change notifications so bound settings views refresh.
 */
using Helpers.Classes;
using Newtonsoft.Json;

namespace Helpers.Survey;

public class AnswerItem
{
    public string Title { get; set; }

    /// <summary>
    /// Excluded from JSON, so a selection is never saved and reloads as false.
    /// </summary>
    [JsonIgnore]
    public bool IsSelected { get; set; }

    public AnswerItem()
    {
        Title = "";
    }
}

public class SurveyQuestion : BaseClass
{
    private string _question;
    private AsyncObservableCollection<AnswerItem> _answers;
    private QuestionType _questionType;

    private int _position;

    public QuestionType QuestionType
    {
        get => _questionType;
        set
        {
            _questionType = value;
            NotifyPropertyChanged("QuestionType");
        }
    }

    public string Question
    {
        get => _question;
        set
        {
            _question = value;
            NotifyPropertyChanged("Question");
        }
    }

    public bool Required { get; set; }

    public AsyncObservableCollection<AnswerItem> Answers
    {
        get => _answers;
        set
        {
            _answers = value;
            NotifyPropertyChanged("Answers");
        }
    }

    [JsonIgnore]
    public string TitleInSettings => Helpers.Localization.SettingsText.Instance.SettingsSurveyLabel_Question_number.Replace("{number}", Position.ToString());

    public int Position
    {
        get => _position;
        set
        {
            _position = value;
            // Only positive positions notify TitleInSettings; setting zero or a negative value
            // updates the field without notifying.
            if (Position > 0)
            {
                NotifyPropertyChanged("TitleInSettings");
            }
        }
    }

    public SurveyQuestion()
    {
        // A new question starts as a short answer with one blank answer already present.
        Answers = new AsyncObservableCollection<AnswerItem>();
        Answers.Add(new AnswerItem());
        QuestionType = QuestionType.ShortAnswer;
    }
}
