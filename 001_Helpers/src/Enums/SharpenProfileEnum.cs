/*
 * Sharpening levels from None to High, valued 0 to 3.
 */
namespace Helpers.Enums;

public enum SharpenProfileEnum
{
    None,
    Low,
    Medium,
    High
}
