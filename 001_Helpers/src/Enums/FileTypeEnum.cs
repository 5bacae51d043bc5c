/*
 * File kinds, each with a lowercase Description label; Single's label is photo, not its name.
 */
using System.ComponentModel;

namespace Helpers.Enums;

public enum FileTypeEnum
{
    [Description("animation")]
    Animated,
    [Description("greenscreen")]
    GreenScreen,
    [Description("original")]
    Original,
    [Description("print")]
    Print,
    [Description("photo")]
    Single,
    [Description("video")]
    Video,
    [Description("boomerang")]
    Boomerang
}
