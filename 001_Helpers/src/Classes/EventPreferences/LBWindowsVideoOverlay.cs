/*
 * Overlay settings with integer opacity and video type and no JSON key renames, unlike the
 * string-valued LBVideoOverlay.
 */
namespace Helpers.Classes.EventPreferences;
public class LBWindowsVideoOverlay
{
    public string Path { get; set; }

    public int Opacity { get; set; }

    public bool IsCustomColorEnabled { get; set; }

    public string CustomColor { get; set; }

    public bool IsLoopEnabled { get; set; }

    public int VideoType { get; set; }
}
