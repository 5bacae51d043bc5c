/*
 * On-screen keyboard choices, grouped by Windows version, valued 0 to 4 in declaration order.
 */
namespace Helpers.Enums;

public enum VirtualKeyboardOptionEnum
{
    Windows10UseWindows10Keyboard,
    Windows10UseWindows10UsingAlternateMethod,
    Windows10UseDslrBoothBuiltInEnglishKeyboard,
    Windows7UseDslrBoothKeyboard,
    Windows7DontUseDslrBoothKeyboard
}
