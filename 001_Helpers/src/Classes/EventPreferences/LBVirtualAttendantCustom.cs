/*
 * Custom media for each virtual attendant moment, from start screen to end of session, with
 * random-pick flags for the before and after capture lists.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Helpers.Classes.EventPreferences
{
    public class LBVirtualAttendantCustom
    {
        /// <summary>
        /// Starts both lists empty, so a new instance can be added to or counted without a null
        /// check.
        /// </summary>
        public LBVirtualAttendantCustom()
        {
            BeforeCapture = new List<string>();
            AfterCapture = new List<string>();
        }

        [JsonProperty("afterCaptureRandomEnable")]
        public bool IsAfterCaptureRandomEnabled { get; set; }

        /// <summary>
        /// The JSON key is spelled beforeCountRandomDownEnable, so renaming it breaks existing
        /// data.
        /// </summary>
        [JsonProperty("beforeCountRandomDownEnable")]
        public bool IsBeforeCountRandomDownEnabled { get; set; }

        public string StartScreen { get; set; }
        public List<string> BeforeCapture { get; set; }
        public List<string> AfterCapture { get; set; }
        public string BeforeProcessing { get; set; }
        public string AfterProcessing { get; set; }
        public string EndOfSession { get; set; }
        public string SelectAnEffect { get; set; }
        public string BeforeSignature { get; set; }

        /// <summary>
        /// Binds to the JSON key countdown rather than the property name.
        /// </summary>
        [JsonProperty("countdown")]
        public string CountdownVideo { get; set; }
    }
}
