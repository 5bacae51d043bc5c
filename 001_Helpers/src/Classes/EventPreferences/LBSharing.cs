/*
 * Groups the settings for each sharing channel with the general sharing options. The constructor
 * creates every nested object, so all six are non-null on a new instance.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences
{
    public class LBSharing
    {
        public LBEmail Email { get; set; }

        public LBSMS Sms { get; set; }

        public LBTwitter Twitter { get; set; }

        public LBSharingOptions SharingOptions { get; set; }

        public LBInstagram Instagram { get; set; }

        public LBWhatsApp Whatsapp { get; set; }

        /// <summary>
        /// Json.NET fills these existing objects or replaces them from the data; a key missing from
        /// the JSON leaves the default object in place.
        /// </summary>
        public LBSharing()
        {
            this.Email = new LBEmail();
            this.Sms = new LBSMS();
            this.Twitter = new LBTwitter();
            this.SharingOptions = new LBSharingOptions();
            this.Instagram = new LBInstagram();
            this.Whatsapp = new LBWhatsApp();
        }
    }
}
