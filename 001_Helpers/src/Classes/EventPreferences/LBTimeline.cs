/*
 * Holds timeline settings: speed, duration and start time, all as strings that are not parsed
 * here.
 */
namespace Helpers.Classes.EventPreferences
{
    public class LBTimeline
    {
        public string Speed { get; set; }

        public string Duration { get; set; }

        public string StartTime { get; set; }
    }
}
