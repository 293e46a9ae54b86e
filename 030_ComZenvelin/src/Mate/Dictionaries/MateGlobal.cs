/*
 * Holds the process-wide state that the whiteboard's view models bind to: the signed-in user, the
 * cached file list with the file currently shown, network-error and undo/redo flags, the token and
 * the main window. Most setters raise change notifications through NotifyObject. Changing the user
 * reloads the file cache from CloudHelper. The constructor subscribes to network-change events,
 * and the handler copies the error flag into IsNetError. The message classes read CurrentFile and
 * UserInfo from Instance when they are constructed, so those must be set before messages are
 * built.
 */
using System;
using System.Windows;
using EventCore;
using Com.Zenvelin.DataModel;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.Mate.Msgs;
using Com.Zenvelin.MateFiles;
using Com.Zenvelin.Event;

namespace Com.Zenvelin.Mate.Dictionaries
{
    public class MateGlobal : NotifyObject
    {
        /// <summary>
        /// Created on first read of Instance; nothing here locks, so first access is expected from
        /// one thread.
        /// </summary>
        private static MateGlobal instance;

        private FileCollection fileContents = null;

        private FileContent currentFile = null;

        private bool isNetError = false;

        private bool isOpenUndo = false;

        private bool isOpenRedo = false;

        private string token;

        private Window mainWindow;

        #region Field
        UserModel userInfo = UserModel.Empty;
        /// <summary>
        /// Starts true and is set back to true whenever UserInfo is replaced by an empty user.
        /// </summary>
        public bool IsUpdateWhiteBoard = true;
        #endregion

        #region Attribute
        /// <summary>
        /// Lazily creates the shared object, and with it the event-bus subscription made in the
        /// constructor.
        /// </summary>
        public static MateGlobal Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new MateGlobal();
                }
                return instance;
            }
        }

        public FileCollection FileContents
        {
            get
            {
                // Reading never returns null: an empty collection is created on demand and kept.
                if (fileContents == null)
                {
                    fileContents = new FileCollection();
                }
                return fileContents;
            }

            set
            {
                if (fileContents != value)
                {
                    fileContents = value;
                }

                // Raised on every assignment, even when the same collection is assigned again.
                RaisePropertyChanged("FileContents");
            }
        }
        
        public UserModel UserInfo
        {
            get
            {
                return userInfo;
            }
            set
            {
                // Nothing happens when the same user is assigned again, so the cache reload below
                // runs only on a real change.
                if (userInfo != value)
                {
                    userInfo = value;
                    RaisePropertyChanged("UserInfo");
                    // Also notifies for HasHeadUrl and NameHead, which depend on the user.
                    RaisePropertyChanged("HasHeadUrl", "NameHead");
                    // Writes the field directly, bypassing the FileContents setter, so no
                    // FileContents notification is raised and currentFile still points into the
                    // previous collection.
                    RefleshCache();

                    if(userInfo.IsEmpty())
                    {
                        IsUpdateWhiteBoard = true;
                    }
                }
            }
        }

        public FileContent CurrentFile
        {
            get
            {
                // Falls back to the first cached file and stores it, so later reads keep returning
                // that file until CurrentFile is set. Stays null when the collection is empty.
                if (null == currentFile && FileContents.Count > 0)
                {
                    currentFile = FileContents[0];
                }
                return currentFile;
            }
            set
            {
                if (currentFile != value)
                {
                    currentFile = value;
                    RaisePropertyChanged("CurrentFile");
                }
            }
        }

        public bool IsNetError
        {
            get
            {
                return isNetError;
            }
            set
            {
                if (isNetError != value)
                {
                    isNetError = value;
                    RaisePropertyChanged("IsNetError");
                }
            }
        }
        
        public bool IsOpenUndo
        {
            get
            {
                return isOpenUndo;
            }
            set
            {
                // Unlike IsNetError, this raises a notification on every assignment, even when the
                // value is unchanged; IsOpenRedo does the same.
                isOpenUndo = value;
                RaisePropertyChanged("IsOpenUndo");
            }
        }

        public bool IsOpenRedo
        {
            get
            {
                return isOpenRedo;
            }
            set
            {
                isOpenRedo = value;
                RaisePropertyChanged("IsOpenRedo");
            }
        }

        internal MqttInterfaces MsgInstance
        {
            get
            {
                // Nothing is cached here; each read asks MqttInterfaces.Instances() again.
                return MqttInterfaces.Instances();
            }
        }

        public string Token
        {
            // Token and MainWindow are plain storage with no change notification, so bindings
            // won't see updates.
            get => token; set
            {
                token = value;
            }
        }

        public Window MainWindow
        {
            get => mainWindow;
            set
            {
                mainWindow = value;
            }
        }

        #endregion



        public MateGlobal()
        {
            EventBus.GetInstance().Register<NetChangedEventData>(NetChangedHandle);
        }

        private void RefleshCache()
        {
            fileContents = CloudHelper.Instances().GetFileCaches();
        }

        private void NetChangedHandle(object sender, IEventData eventData)
        {
            // Events of any other type are ignored by this cast-and-check.
            NetChangedEventData pNetChangedEventData = eventData as NetChangedEventData;
            if (pNetChangedEventData != null)
            {
                this.IsNetError = pNetChangedEventData.IsError;
            }
        }

        public void SetUndoBtnState()
        {
            // Enables undo and disables redo together, raising both notifications.
            this.IsOpenUndo = true;
            this.IsOpenRedo = false;
        }

        public Size MainScale
        {
            get {
                double width = SystemParameters.PrimaryScreenWidth;
                double height = SystemParameters.PrimaryScreenHeight;
                // Ratio against a 1920×1080 design size, using WPF device-independent units.
                // Example: a 2560×1440 screen at 100% DPI gives (1.333, 1.333). The same screen at
                // 150% reports about 1706.67×960, giving about (0.889, 0.889).
                double Xscale = width / 1920;
                double Yscale = height / 1080;
                return new Size(Xscale, Yscale);
            }
        }
    }
}
