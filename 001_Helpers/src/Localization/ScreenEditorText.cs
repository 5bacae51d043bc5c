/*
 * Holds the one static shared instance of these texts for data binding.
 */
namespace Helpers.Localization
{
    public class ScreenEditorText : LocalizedText
    {
        public static ScreenEditorText Instance { get; } = new ScreenEditorText();
    }
}
