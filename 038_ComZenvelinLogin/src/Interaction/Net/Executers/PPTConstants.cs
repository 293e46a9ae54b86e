/*
 * Defines string constants for actions such as open, next and jump and for states such as opened,
 * closed and out of sync; being const, their values are copied into callers at compile time.
 */
namespace Com.Zenvelin.Login.Interaction.Net.Executers
{
    class PPTConstants
    {
        public const string Open = "open";
        public const string Close = "close";
        public const string Previous = "pre";
        public const string Next = "next";
        public const string Jump = "jump";
        public const string Cancel = "cancel";
        public const string ReSync = "resync";
        public const string QuickOpen = "quickOpen";
        public const string Opened = "opened";
        public const string Closed = "closed";
        /// <summary>
        /// Spellings mix styles (file_not_exist, quickOpen), so matching code should use these
        /// constants.
        /// </summary>
        public const string FileNotExist = "file_not_exist";
        public const string OutSync = "out_of_sync";
        public const string Page = "page";
        public const string Downloading = "downloading";
        public const string Showinfo = "showinfo";
        public const string OpenError = "openError";
    }
}
