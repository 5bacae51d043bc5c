/*
 * Video capture preferences, kept as strings: countdown, duration, pre- and post-roll clips with
 * thumbnails, overlay image and quality, plus a flag to keep the unoverlaid video.
 */
using Newtonsoft.Json;

namespace Helpers.Classes.EventPreferences;
public class LBVideo
{
    public string CountDown { get; set; }

    public string Duration { get; set; }

    public string GetReadyLabel { get; set; }

    public string PreRollVideo { get; set; }

    public string PostRollVideo { get; set; }

    public string OverlayImage { get; set; }

    public string PreRollVideoThumb { get; set; }

    public string PostRollVideoThumb { get; set; }

    public string Quality { get; set; }

    /// <summary>
    /// Bound to the snake_case key video_size, unlike the other properties.
    /// </summary>
    [JsonProperty("video_size")]
    public string VideoSize { get; set; }

    // Also saves the original video without the overlay.
    public bool SaveOriginalVideo { get; set; }
}
