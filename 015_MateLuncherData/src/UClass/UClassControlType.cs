/*
 * Control commands; None (0) is the default when unset.
 */
namespace MateLuncher.Data.UClass
{
    public enum UClassControlType
    {
        None = 0,
        Open = 1,
        Exit = 2,
        QuitUClass = 3,
        TouchControl = 4
    }
}
