using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Com.Zenvelin.AppInteraction.Event;
using Com.Zenvelin.Login.KeyMonitor;
using EventCore;
using Xunit;

namespace Altimeter.Tests
{
    /// <summary>
    /// The document camera's key callbacks as ShowCaseMonitor turns them into KeyEventMsg for MainWindow, and its
    /// restart by the CPU monitor (UnInit, then Init).
    /// </summary>
    public class ShowCaseMonitorTests
    {
        [Fact]
        public void KeyCallback_DropsTheSameKeyWithin200ms()
        {
            var keys = new List<string>();
            BusEventHanlder handler = (sender, data) => { lock (keys) keys.Add(((KeyEventMsg)data).KeyValue); };
            EventBus.GetInstance().Register<KeyEventMsg>(handler);
            try
            {
                ShowCaseMonitor monitor = ShowCaseMonitor.Instance;
                monitor.HIDDEVCALLBACK(8, IntPtr.Zero);
                monitor.HIDDEVCALLBACK(8, IntPtr.Zero);
                monitor.HIDDEVCALLBACK(0, IntPtr.Zero);
                monitor.HIDDEVCALLBACK(3, IntPtr.Zero);
                Thread.Sleep(250);
                monitor.HIDDEVCALLBACK(3, IntPtr.Zero);

                var watch = Stopwatch.StartNew();
                while (watch.ElapsedMilliseconds < 3000 && Count(keys) < 3)
                {
                    Thread.Sleep(20);
                }
                Thread.Sleep(100);
                lock (keys)
                {
                    Assert.Equal(new[] { "8", "3", "3" }, keys);
                }
            }
            finally
            {
                EventBus.GetInstance().UnRegister<KeyEventMsg>(handler);
            }
        }

        [Fact]
        public void InitAfterUnInit_StartsTheDeviceWatchAgain()
        {
            ShowCaseMonitor monitor = ShowCaseMonitor.Instance;
            monitor.Init();
            monitor.IsMonitorInited = false;

            monitor.UnInit();
            monitor.Init();

            Assert.True(monitor.IsMonitorInited);
        }

        private static int Count(List<string> keys)
        {
            lock (keys)
            {
                return keys.Count;
            }
        }
    }
}
