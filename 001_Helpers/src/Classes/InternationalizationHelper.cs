namespace Helpers.Classes
{
    /// <summary>
    /// Holds the id of the language the UI runs in. AppSettings.LanguageId pushes every change here.
    /// </summary>
    public static class InternationalizationHelper
    {
        public const string EnglishLanguageId = "en";

        public static string LanguageId { get; set; } = EnglishLanguageId;
    }
}
