/*
 * Watches for a document camera being plugged in or removed through EloamDll callbacks and turns
 * its hardware key presses into KeyEventMsg events on the EventBus. Init registers the
 * device-change callback once. When a device with one of two accepted names arrives, key listening
 * starts and an Open message is published; its removal stops key listening and publishes Closed.
 * isHid tracks whether key listening is active, and key values pass a 200 ms repeat filter before
 * being published.
 */
using Com.Zenvelin.AppInteraction.Event;
using Com.Zenvelin.Utils;
using EventCore;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Com.Zenvelin.Login.KeyMonitor
{
    public class ShowCaseMonitor: LogObject
    {
        private static ShowCaseMonitor instance;

        /// <summary>
        /// Delegates handed to native code are kept in fields so the garbage collector cannot
        /// reclaim them while EloamDll may still call them.
        /// </summary>
        private ELOAM_HIDDEVCALLBACK hidCallback;

        private ELOAM_DEVCHANGECALLBACK devchangeCallback;

        private bool isHid = false;

        /// <summary>
        /// Ticks of the last key press; zero at start, so the first press always passes the repeat
        /// filter.
        /// </summary>
        private long lastPressTime;
        private int lastPressVlaue;
        private bool isInited;

        public static ShowCaseMonitor Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ShowCaseMonitor();
                }
                return instance;
            }
        }
        public bool IsMonitorInited { get; set; }
        private ShowCaseMonitor()
        {
            CheckMateLuncher();
        }

        /// <summary>
        /// Runs once: isInited blocks repeats until UnInit clears it.
        /// </summary>
        public void Init()
        {
            if (isInited)
            {
                return;
            }
            try
            {
                //注册设备插拔事件监听
                devchangeCallback = new ELOAM_DEVCHANGECALLBACK(DEVCHANGECALLBACK);
                //注册按键监听
                hidCallback = new ELOAM_HIDDEVCALLBACK(HIDDEVCALLBACK);
                isHid = false;
                var result = EloamDll.EloamGlobal_InitDevs(devchangeCallback, IntPtr.Zero);
                // IsMonitorInited and isInited are set even when InitDevs does not return 1; only
                // a thrown exception leaves isInited false, so Init can be tried again.
                IsMonitorInited = true;
                if (result != 1)
                {
                    Log.Info($@"高拍仪设备初始化失败!");
                }
                isInited = true;
            }
            catch (Exception e)
            {
                Log.Error($@"Init:{e}");
            }
        }

        /// <summary>
        /// Tears down the key listener before the device listener, so a later Init starts both again.
        /// </summary>
        public void UnInit()
        {
            EloamDll.EloamGlobal_DeinitHidDev();
            EloamDll.EloamGlobal_DeinitDevs();
            isInited = false;
        }

        private void CheckMateLuncher()
        {
            BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("VelriVan.exe"));
        }

        public void DEVCHANGECALLBACK(int type, int idx, int dbt, IntPtr userData)
        {
            Log.Debug($@"DEVCHANGECALLBACK: type:{type}");
            //判断是视频类型的设备变化
            if (1 != type)
            {
                return;
            }
            //1表示设备插入
            if (1 == dbt)
            {
                // Prevents a second arrival event from starting key listening again.
                if (!isHid)//是否已经初始化按键监听
                {
                    var yourdevicename = Marshal.PtrToStringAuto(EloamDll.EloamGlobal_GetFriendlyName(1, idx));
                    Log.Debug("监控到高拍仪接入，名称：" + yourdevicename);
                    // Names are compared exactly, so any other device or spelling is only logged.
                    if (yourdevicename == "RG-IIB-HS1000E" || yourdevicename == "RG-IIB-HS1000E_V2")
                    {
                        isHid = true;
                        //初始化按键监听
                        EloamDll.EloamGlobal_InitHidDev(hidCallback, IntPtr.Zero);
                        var keyboardMsg = new KeyEventMsg() { KeyValue = "Open" };
                        EventBus.GetInstance().AsycTriggerAction(keyboardMsg);
                    }
                }
            }
            //2表示设备拔出
            else if (2 == dbt)
            {
                var yourdevicename = Marshal.PtrToStringAuto(EloamDll.EloamGlobal_GetFriendlyName(1, idx));
                Log.Debug("监控到高拍仪断开，名称：" + yourdevicename);
                if (yourdevicename == "RG-IIB-HS1000E" || yourdevicename == "RG-IIB-HS1000E_V2")
                {
                    // Key listening is stopped and Closed is sent only if an arrival started it.
                    if (isHid == true)
                    {
                        isHid = false;
                        //反初始化按键监听
                        EloamDll.EloamGlobal_DeinitHidDev();
                        var keyboardMsg = new KeyEventMsg() { KeyValue = "Closed" };
                        EventBus.GetInstance().AsycTriggerAction(keyboardMsg);
                    }
                }
            }

        }

        public void HIDDEVCALLBACK(int it, IntPtr userData)
        {
            Log.Debug("监控到高拍仪按键：值" + it);
            // Values of zero or below are ignored.
            if (0 < it)
            {
                // A repeat of the same value within 200 ms is dropped, and the timestamp still
                // moves forward, so a steady stream keeps being dropped. Value 3 at 0 ms is sent,
                // at 150 ms dropped, at 300 ms dropped (150 ms gap), and at 500 ms sent (a 200 ms
                // gap is not under 200). A different value is always sent.
                if ((new TimeSpan(DateTime.Now.Ticks - lastPressTime)).TotalMilliseconds < 200 && it == lastPressVlaue)
                {
                    Log.Debug("短时间内收到两条相同的按键信息，过滤");
                    lastPressTime = DateTime.Now.Ticks;
                    lastPressVlaue = it;
                    return;
                }
                lastPressTime = DateTime.Now.Ticks;
                lastPressVlaue = it;
                var keyboardMsg = new KeyEventMsg() { KeyValue = it.ToString() };
                EventBus.GetInstance().AsycTriggerAction(keyboardMsg);
            }
        }

        /// <summary>
        /// Stops key listening directly, leaving isHid unchanged.
        /// </summary>
        public void DeinitHidDev()
        {
            EloamDll.EloamGlobal_DeinitHidDev();
        }

        /// <summary>
        /// Uses hidCallback, which is only assigned in Init, so this needs Init to have run; isHid
        /// is not changed.
        /// </summary>
        public void InitHidDev()
        {
            EloamDll.EloamGlobal_InitHidDev(hidCallback, IntPtr.Zero);
        }
    }
}
