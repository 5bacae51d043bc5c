/*
 * Holds one media item's source, resized, overlay and output paths and sort order.
 */
namespace Helpers.Classes;

public class AnimatedVideoAndGifFileInfo
{
    public string File { get; set; }
    public string ResizedFile { set; get; }
    public string Overlay { get; set; }
    public string Outfile { set; get; }
    public int Order { set; get; }
}
