/*
 * Screen template kinds; WelcomeScreen is 1 and the next two follow as 2 and 3.
 */
namespace Helpers.Enums;
public enum ScreenTemplateType
{
    WelcomeScreen = 1,
    CaptureScreen,
    SharingScreen
}
