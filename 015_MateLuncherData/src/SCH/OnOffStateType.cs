/*
 * On/off state, with None (0) as the unset default.
 */
namespace MateLuncher.Data.SCH
{
    public enum OnOffStateType
    {
        None = 0,
        On = 1,
        Off = 2
    }
}
