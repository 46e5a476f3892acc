/*
 * Icon kinds passed to IDynamicAlert.ShowIconAlert, numbered 0 to 2.
 */
namespace Syrovex.Core
{
    public enum IconType
    {
        RedCross = 0,
        OrangeExclamation = 1,
        GreenTick = 2
    }
}
