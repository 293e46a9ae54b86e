/*
 * Operations to open PPT, the whiteboard or sync teaching; None is 0.
 */
namespace MateLuncher.Data.UClass
{
    public enum UClassOperationType
    {
        None = 0,
        OpenPPT = 1,
        OpenWhiteBoard = 2,
        OpenSyncTeach=3
    }
}
