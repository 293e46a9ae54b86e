/*
 * A content module that shows a native file list for one folder. The constructor only stores the
 * display name, icon key, folder path and native-drive flag. Init builds a NativeFileListControl
 * from those values the first time it runs, and Content is null until then. UnInit clears the init
 * flag, so the next Init builds a new control.
 */
using Com.Zenvelin.Cloud.UIControl;
using Com.Zenvelin.Language.Lang;
using Com.Zenvelin.Mate.Model;
using Com.Zenvelin.Plugin;
using Com.Zenvelin.VelriVan.Windows.UIControl;
using System;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin.VelriVan
{
    public class ResourceModule : ContentModule
    {
        UIElement content = null;

        public override UIElement Content
        {
            get
            {
                return content;
            }
        }

        public override string Name
        {
            get
            {
                return null;
            }
        }

        public override string DisplayName
        {
            get
            {
                return displayName;
            }
        }

        public override double Index
        {
            get
            {
                return 1;
            }
        }

        public override ImageSource Icon
        {
            get
            {
                return null;
            }
        }

        bool isSelect;
        /// <summary>
        /// Setting it raises a change notification named FontIcon, so bindings re-read the icon
        /// text.
        /// </summary>
        public override bool IsSelect
        {
            get
            {
                return isSelect;
            }
            set
            {
                isSelect = value;
                SetPropretyChanged(this, "FontIcon");
            }
        }

        /// <summary>
        /// Looks up the icon key given to the constructor through SR.GetString.
        /// </summary>
        public override string FontIcon
        {
            get
            {
                return SR.GetString(FontIconValue);
            }
        }

        public double FontSize
        {
            get
            {
                return 20;
            }
        }

        bool isInit = false;
        public override bool IsInit
        {
            get
            {
                return isInit;
            }
        }

        string displayName = string.Empty;
        string bootPath = string.Empty;
        bool isNativeDrive = true;
        /// <summary>
        /// No control is built here; isNative defaults to true.
        /// </summary>
        public ResourceModule(string name, string icon, string folderPath, bool isNative = true)
        {
            try
            {
                displayName = name;
                FontIconValue = icon;
                bootPath = folderPath;
                isNativeDrive = isNative;
            }
            catch (Exception ex)
            {
                log.Error("", ex);
            }
        }

        void InitEvent()
        {
        }

        void UnInitEvent()
        {
        }

        /// <summary>
        /// Always returns true; a repeat call while initialized keeps the existing control.
        /// </summary>
        public override bool Init()
        {
            if (!isInit)
            {
                content = new NativeFileListControl(displayName, bootPath, isNativeDrive);
                isInit = true;
            }

            return true;
        }

        public override string SetInfo(int type, string info)
        {
            return null;
        }

        /// <summary>
        /// Does nothing unless initialized. content is not cleared, so Content keeps returning the
        /// old control until Init replaces it.
        /// </summary>
        public override void UnInit()
        {
            if (!isInit)
            {
                return;
            }

            isInit = false;
            UnInitEvent();
        }
    }
}
