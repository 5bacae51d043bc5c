/*
 * GIF output sizes: 720p or 1080p rectangles and squares, plus 1080x720.
 */
namespace Helpers.Enums;

public enum GifModeEnum
{
    Rectangle720p,
    Rectangle1080p,
    Square720p,
    Square1080p,
    Rectangle1080x720
}
