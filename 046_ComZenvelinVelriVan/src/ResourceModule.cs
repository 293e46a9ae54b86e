/*
 * A navigation content module that shows a file list for one folder, built lazily the first time
 * it is initialised. The constructor only stores the display name, icon key, folder path and
 * native flag. Init creates the NativeFileListControl once and returns true on every call. UnInit
 * clears only the flag, so the next Init builds a new control in place of the old one.
 */
using System.Windows;
using System.Windows.Media;
using Com.Zenvelin.Plugin;
using System;
using Com.Zenvelin.Cloud.UIControl;

namespace Com.Zenvelin.VelriVan
{
    public class ResourceModule : ContentModule
    {
        private UIElement content = null;
        private bool isSelect = false;
        private bool isInit = false;

        public override UIElement Content
        {
            get { return content; }
        }

        public override string Name
        {
            get { return null; }
        }

        public override string DisplayName
        {
            get { return displayName; }
        }
        public override double Index
        {
            get
            {
                // Fixed at 1 for every instance.
                return 1;
            }
        }

        public override ImageSource Icon
        {
            get { return null; }
        }

        public override bool IsSelect
        {
            // Raises a change for FontIcon rather than for IsSelect, so bindings to the icon
            // refresh when the selection changes.
            set { isSelect = value; SetPropretyChanged(this, "FontIcon"); }
            get { return isSelect; }
        }

        public override string FontIcon
        {
            // Looks up the icon key stored by the constructor through SR.
            get { return SR.GetString(this.FontIconValue); }
        }

        public double FontSize
        {
            get
            {
                return 20;
            }
        }

        public override bool IsInit
        {
            get
            {
                return isInit;
            }
        }

        private string displayName = string.Empty;
        private string bootPath = string.Empty;
        private bool isNativeDrive = true;
        /// <summary>
        /// isNative defaults to true and is passed to the file list control in Init.
        /// </summary>
        public ResourceModule(string name, string icon, string folderPath, bool isNative = true)
        {
            try
            {
                this.displayName = name;
                this.FontIconValue = icon;
                this.bootPath = folderPath;
                this.isNativeDrive = isNative;
            }
            catch (Exception e)
            {
                log.Error("", e);
            }
        }

        public override bool Init()
        {
            // Guarded so repeated calls keep the existing control.
            if (!isInit)
            {
                content = new NativeFileListControl(this.displayName, bootPath, isNativeDrive);
                isInit = true;
            }
            return true;
        }

        private void InitEvent()
        {
        }

        /// <summary>
        /// Accepts nothing and returns null for every type.
        /// </summary>
        public override string SetInfo(int type, string info)
        {
            return null;
        }

        public override void UnInit()
        {
            // Only an initialised module resets; content is kept until the next Init replaces it.
            if (!isInit)
            {
                return;
            }
            isInit = false;
            UnInitEvent();
        }

        private void UnInitEvent()
        {
        }
    }
}
