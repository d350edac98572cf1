/*
 * Two-value switch, Off (0) and On (1), for on/off settings.
 */
namespace BeeKeeper.Utilities
{
    public enum Toggle
    {
        Off,
        On
    }
}
