/*
 * Survey question kinds: short or long text, multiple choice, email and phone.
 */
namespace Helpers.Survey;

public enum QuestionType
{
    ShortAnswer,
    LongAnswer,
    MultipleChoice,
    Email,
    Phone
}
