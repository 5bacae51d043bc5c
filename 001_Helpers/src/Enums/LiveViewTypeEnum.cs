/*
 * Live view mode, photo or video, valued 1 and 2.
 */
namespace Helpers.Enums;

public enum LiveViewTypeEnum
{
    Photo = 1,
    Video = 2
}
