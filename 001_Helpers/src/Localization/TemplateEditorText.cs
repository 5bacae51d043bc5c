/*
 * Provides the one static instance that bindings to these texts share.
 */
namespace Helpers.Localization
{
    public class TemplateEditorText : LocalizedText
    {
        public static TemplateEditorText Instance { get; } = new TemplateEditorText();
    }
}
