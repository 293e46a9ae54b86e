/*
 * Holds a process-wide download status for the ECDict resource. Each assignment raises
 * StaticPropertyChanged so WPF bindings to the static property refresh.
 */
using Com.Zenvelin.Constant;
using Com.Zenvelin.WhiteBoard.Enums;
using System.ComponentModel;
using System.IO;

namespace Com.Zenvelin.WhiteBoard
{
    public static class WhiteBoardManager
    {
        private static ResourcesStatus isECDictDownloaded;

        public static ResourcesStatus IsECDictDownloaded
        {
            get { return isECDictDownloaded; }
            set
            {
                isECDictDownloaded = value;
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("IsECDictDownloaded"));
            }
        }

        /// <summary>
        /// Runs before the first use of the class. It marks Downloaded only if the ECDict database
        /// file already exists; otherwise the status keeps its default value.
        /// </summary>
        static WhiteBoardManager()
        {
            if (File.Exists(Constants.ECDictDbFile))
            {
                IsECDictDownloaded = ResourcesStatus.Downloaded;
            }
        }

        public static event PropertyChangedEventHandler StaticPropertyChanged;
    }
}
