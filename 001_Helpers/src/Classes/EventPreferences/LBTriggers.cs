/*
 * Holds a trigger target, given as an application name and a URL string.
 */
namespace Helpers.Classes.EventPreferences
{
    public class LBTriggers
    {
        public string TriggerApplication { get; set; }

        public string TriggerUrl { get; set; }
    }
}
