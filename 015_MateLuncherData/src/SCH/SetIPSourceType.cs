/*
 * Records which side set the IP binding; None (0) means not yet.
 */
namespace MateLuncher.Data.SCH
{
    public enum SetIPSourceType
    {
        None = 0,
        SCC1000 = 1,
        UClass = 2,
    }
}
