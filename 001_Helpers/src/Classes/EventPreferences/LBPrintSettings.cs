/*
 * Holds print limits and print-screen texts. Every flag and count is nullable, so a setting left
 * out of the data stays null instead of reading as false or zero.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences
{
    public class LBPrintSettings
    {
        public bool? IsLimitPrintsEnabled { get; set; }

        public int? MaxEventPrints { get; set; }

        public int? MaxGuestCopies { get; set; }

        public bool? IsShowPrintButtonEnabled { get; set; }

        public bool? IsPrintAutomaticallyEnabled { get; set; }

        public bool? IsPrintToBothPrintersEnabled { get; set; }

        public string PrintingMessage { get; set; }

        public string PrintCopiesTitle { get; set; }

        public string PrintButtonLabel { get; set; }

        public string TextCopies { get; set; }
    }
}
