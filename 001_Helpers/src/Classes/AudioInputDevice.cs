/*
 * Describes an audio input by display name and id; GetNoAudioInputDevice builds a new entry on
 * each call, with the NoAudioId sentinel and the localized no-audio label.
 */
using Helpers.Localization;

namespace Helpers.Classes
{
    public class AudioInputDevice : BaseFieldClass
    {
        public static string NoAudioId = "NO-AUDIO";
        public static string NoSetting = "NO-SETTING";

        public static AudioInputDevice GetNoAudioInputDevice()
        {
            return new AudioInputDevice
            {
                Name = GlobalText.Instance.NoAudioButton_No_Audio,
                Id = NoAudioId
            };
        }

        public string Name { get; set; }
        public string Id {get; set;}
    }
}
