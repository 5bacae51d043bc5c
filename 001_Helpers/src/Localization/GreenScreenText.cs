/*
 * Exposes a single shared instance of these localized texts for binding.
 */
namespace Helpers.Localization
{
    public class GreenScreenText : LocalizedText
    {
        public static GreenScreenText Instance { get; } = new GreenScreenText();
    }
}
