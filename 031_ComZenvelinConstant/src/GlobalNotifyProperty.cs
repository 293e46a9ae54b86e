/*
 * Holds process-wide UI state in static properties and raises the static StaticPropertyChanged
 * event for NetError and IsEnableOneStroke. IsEnableOneStroke is saved through GlobalConfig under
 * "EnableOneStroke" as "1" or "0"; GetIsEnableOneStroke loads it and, by assigning through the
 * property, raises the event and saves the value again.
 */
using Com.Zenvelin.Utils;
using System;
using System.ComponentModel;

namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// 供外部通知的属性类，需要不断完善新增
    /// </summary>
    public class GlobalNotifyProperty
    {
        private static bool isNetError = false;
        private static double primaryScreenHeight = 0;
        private static double primaryScreenWidth = 0;
        private static bool isEnableOneStroke = false;
        public static string LastPlayerMutePoetryID = string.Empty;
        public static string LastSystemMutePoetryID = string.Empty;

        /// <summary>
        /// 断网信号
        /// </summary>
        public static bool NetError
        {
            get
            {
                return isNetError;
            }

            set
            {
                // The event fires only on an actual change, so repeated reports of the same state
                // notify no one.
                if (isNetError != value)
                {
                    isNetError = value;
                    OnStaticPropertyChanged("NetError");
                }
            }
        }

        /// <summary>
        /// 屏幕高度
        /// </summary>
        public static double PrimaryScreenHeight
        {
            get => primaryScreenHeight;
            set => primaryScreenHeight = value;
        }

        /// <summary>
        /// 屏幕宽度
        /// </summary>
        public static double PrimaryScreenWidth
        {
            get => primaryScreenWidth;
            set => primaryScreenWidth = value;
        }

        /// <summary>
        /// 设置单指模式
        /// </summary>
        public static bool IsEnableOneStroke
        {
            get { return isEnableOneStroke; }
            set
            {
                // Unlike NetError, every assignment raises the event and writes the config, even
                // when the value is unchanged.
                isEnableOneStroke = value;
                OnStaticPropertyChanged("IsEnableOneStroke");
                SaveIsEnableOneStroke(value);
            }
        }

        /// <summary>
        /// 根据了解到的需求判断是否需要弹出无网提示
        /// </summary>
        public static bool IsNeedShowPopupNetError
        {
            // Recomputed on each read; an IsScreen of null counts as false here.
            get { return GlobalConfig.IsScreen == true || Constants.IsPPT ||
                        Constants.IsAltimeter; }
        }

        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        public static void OnStaticPropertyChanged(string property)
        {
            // The sender is null because the properties are static; handlers tell changes apart by
            // PropertyName.
            StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs(property));
        }


        public static void SaveIsEnableOneStroke(bool value)
        {
            try
            {
                GlobalConfig.UpdateConfig("EnableOneStroke", value ? "1" : "0");
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
        }

        public static void GetIsEnableOneStroke()
        {
            try
            {
                // Only the exact string "1" enables it; a missing key, any other value or an
                // exception ends with false being assigned.
                if (GlobalConfig.GetConfigValue("EnableOneStroke", "0").ToString() == "1")
                {
                    IsEnableOneStroke = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                LogUtil.Log.Error(ex);
            }
            IsEnableOneStroke = false;
        }
    }
}
