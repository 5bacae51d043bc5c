/*
 * Video overlay settings with path, color and opacity held as strings; the three flags bind to
 * snake_case JSON keys through JsonProperty.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences;
public class LBVideoOverlay
{
    public string OverlayPath { get; set; }

    public string OverlayVideoColor { get; set; }

    public string OverlayVideoOpacity { get; set; }

    [JsonProperty("apply_overlay_color")]
    public bool ApplyOverlayColor { get; set; }

    [JsonProperty("selected")]
    public bool IsSelected { get; set; }

    [JsonProperty("loop_overlay_video")]
    public bool LoopOverlayVideo { get; set; }
}
