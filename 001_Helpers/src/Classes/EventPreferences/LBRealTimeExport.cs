/*
 * Holds four flags selecting which outputs (prints, originals, GIFs, videos) are exported in real
 * time.
 */
namespace Helpers.Classes.EventPreferences
{
    public class LBRealTimeExport
    {
        public bool IsExportPrintsEnabled { get; set; }

        public bool IsExportOriginalsEnabled { get; set; }

        public bool IsExportGifsEnabled { get; set; }

        public bool IsExportVideosEnabled { get; set; }
    }
}
