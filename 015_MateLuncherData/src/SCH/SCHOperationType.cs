/*
 * SCH operations; 0 is None, the default when unset.
 */
namespace MateLuncher.Data.SCH
{
    public enum SCHOperationType
    {
        None = 0,
        OpenGuideWindow = 1,
        PlayScreen = 2
    }
}
