/*
 * Video orientation: landscape, portrait or square, valued 1 to 3.
 */
namespace Helpers.Enums;

public enum VideoTypeEnum
{
    Landscape = 1,
    Portrait = 2,
    Square = 3
}
