/*
 * Supported output video sizes; each name carries its pixel dimensions.
 */
namespace Helpers.Classes;

public enum VideoResolutionEnum
{
    HD_1280x720,
    FullHD_1920x1080,
    Square_720x720,
    Square_1080x1080
}
