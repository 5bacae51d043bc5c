/*
 * Holds one print layout as the path to its template file.
 */
namespace Helpers.Classes.EventPreferences
{
    public class LBPrintLayout
    {
        public string TemplatePath { get; set; }
    }
}
