/*
 * Holds live-view display settings: a mirror flag and an integer rotation whose unit is not
 * defined here.
 */
namespace Helpers.Classes.EventPreferences
{
    public class LBLiveView
    {
        public bool Mirror { get; set; }

        public int Rotation { get; set; }
    }
}
