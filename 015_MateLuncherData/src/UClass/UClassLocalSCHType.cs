/*
 * Guide actions for the local SCH; 0 means None.
 */
namespace MateLuncher.Data.UClass
{
    public enum UClassLocalSCHType
    {
        None = 0,
        OpenGuide = 1,
        CloseGuide = 2
    }
}
