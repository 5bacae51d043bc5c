/*
 * Three choices for applying an effect, numbered from 1, not 0.
 */
namespace Helpers.Enums
{
    public enum EffectSettingEnum
    {
        No = 1,
        Automatically = 2,
        Ask = 3
    }
}
