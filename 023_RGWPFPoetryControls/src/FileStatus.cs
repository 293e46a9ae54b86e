/*
 * Lists three file states, with Downloading as the default value.
 */
namespace RG.WPF.Poetry.Controls
{
    public enum FileStatus
    {
        Downloading,
        Completed,
        None
    }
}
