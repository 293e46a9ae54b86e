/*
 * Keeps one shared Word interop ApplicationClass object for the process and gets a new one when
 * the cached object stops answering. GetWordApplicationClass probes the cached object and calls
 * CloseApplication if the probe throws. It then calls CreateApplicationClass, which first tries
 * CreateClassByWpsOrOffice (attach to or create through the kwps.application ProgID, then attach
 * to a running Word.Application) and only after that constructs a new ApplicationClass directly.
 * If direct construction throws, an external program is started through WpsOfficeHelper and the
 * attach path is retried for about five seconds. Every method reads or resets the
 * wordApplicationClass field. CheckComEnvironment only writes log lines about registry entries.
 */
using Microsoft.Office.Interop.Word;
using System;
using System.Threading;

namespace Com.Zenvelin.DocumentsShow.Utils
{
    public class ApplicationClassProvider
    {
        private static ApplicationClassProvider instance = null;
        /// <summary>
        /// Created on first read, and that same read runs CheckComEnvironment, so the registry
        /// logging happens once for each instance created here.
        /// </summary>
        public static ApplicationClassProvider Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ApplicationClassProvider();
                    instance.CheckComEnvironment();
                }
                return instance;
            }
        }

        /// <summary>
        /// The single cached COM object. Null means none is held, and the next
        /// GetWordApplicationClass call will try to obtain one.
        /// </summary>
        private Microsoft.Office.Interop.Word.ApplicationClass wordApplicationClass = null;
        /// <summary>
        /// Tells which path produced the object. Exists means the cached one was kept and None
        /// means no path succeeded. Only ApplicationClass, a freshly constructed object, makes
        /// GetWordApplicationClass add a document.
        /// </summary>
        private enum CreateClassTypes
        {
            None,
            Exists,
            Wps,
            Office,
            ApplicationClass,
        }

        public Microsoft.Office.Interop.Word.ApplicationClass GetWordApplicationClass()
        {
            try
            {
                if (wordApplicationClass != null)
                {
                    // Reading Documents is only a liveness probe. If the COM server behind the
                    // cached object has gone away the call throws, and the catch drops the object
                    // so a new one is obtained below.
                    var documents = wordApplicationClass.Documents;
                }
            }
            catch
            {
                CloseApplication();
            }

            // When the probe passed, this returns Exists and the cached object is returned
            // unchanged. The result can be null if no path assigns the field.
            var createResult = CreateApplicationClass();
            if (createResult == CreateClassTypes.ApplicationClass)
            { 
                object missing = System.Reflection.Missing.Value;
                object visible = false;
                // Only a freshly constructed instance gets a document added. False is passed in
                // the Visible position and Missing for the other optional arguments.
                wordApplicationClass.Documents.Add(ref missing, ref missing, ref missing, ref visible);
            }
            return wordApplicationClass;
        }

        private CreateClassTypes CreateApplicationClass()
        {
            // Attaching to or creating through the ProgIDs is tried before constructing a new
            // ApplicationClass.
            var createResult = CreateClassByWpsOrOffice();
            if (createResult != CreateClassTypes.None)
            { 
                return createResult;
            }

            if (wordApplicationClass == null)
            { 
                try
                {
                    // Reached only when the attach path returned None and nothing is cached.
                    wordApplicationClass = new Microsoft.Office.Interop.Word.ApplicationClass();
                    return CreateClassTypes.ApplicationClass;
                }
                catch (Exception ex)
                {
                    Com.Zenvelin.Utils.LogUtil.Log.Error("ApplicationClass Error: " + ex);
                    Com.Zenvelin.Utils.LogUtil.Log.Info("com异常，启动office或wps，准备使用它们进程创建实例");

                    // 已知问题：office会调起进程启动一个没有Word窗口，启动后一直等待，需要手动关闭，会弹出提示，基本无解。
                    // 这时我们先启动office或wps，再通过它们Com进行创建，如果有Word窗口都可以创建成功。
                    if (WpsOfficeHelper.Instance.StartOfficeWpsExe())
                    { 
                        // Nothing ever signals this event, so WaitOne(300) only acts as a 300 ms
                        // pause between attempts.
                        AutoResetEvent resetEvent = new AutoResetEvent(false);
                        DateTime startTime = DateTime.Now;
                        // Each pass checks the elapsed time, waits 300 ms, then retries the attach
                        // path, but only when CheckHasWordProcess returns true. With the 5 s limit
                        // that is roughly 16 passes before falling through to None.
                        while (true)
                        {
                            var ts1 = DateTime.Now - startTime;
                            if (ts1.TotalSeconds >= 5) // wps需要一定时间才会加载进来，这需要一定时间
                            { 
                                Com.Zenvelin.Utils.LogUtil.Log.Info("com异常，启动office或wps，5s内没法创建成功，停止循环");
                                break;
                            }
                            resetEvent.WaitOne(300);

                            if (WpsOfficeHelper.Instance.CheckHasWordProcess())
                            {
                                var tryResult = CreateClassByWpsOrOffice();
                                if (tryResult != CreateClassTypes.None)
                                {
                                    return tryResult;
                                }
                            }
                        }
                        resetEvent.Dispose();
                    }
                }
            }
            return CreateClassTypes.None;
        }

        private CreateClassTypes CreateClassByWpsOrOffice()
        {
            // A cached object short-circuits every lookup, so the field must be cleared, as
            // CloseApplication does, before a new object can be obtained.
            if (wordApplicationClass != null)
            { 
                return CreateClassTypes.Exists;
            }

            if (wordApplicationClass == null)
            { 
                try
                {
                    // First choice is a running object registered as kwps.application. On success
                    // WpsOfficeHelper.StartOrRestartWpsMinTimer is called.
                    wordApplicationClass = (Microsoft.Office.Interop.Word.ApplicationClass)System.Runtime.InteropServices.Marshal.GetActiveObject("kwps.application");
                    WpsOfficeHelper.Instance.StartOrRestartWpsMinTimer();
                    return CreateClassTypes.Wps;
                }
                catch
                {
                    try
                    {
                        // If none is running, the ProgID is resolved to a type and a new instance
                        // is created, then its Visible property is set to false by late binding.
                        // An unregistered ProgID leaves comType null and falls through.
                        object[] aobjArglist = { null };
                        var comType = Type.GetTypeFromProgID("kwps.application");
                        if (comType != null)
                        {
                            wordApplicationClass = (Microsoft.Office.Interop.Word.ApplicationClass)Activator.CreateInstance(comType);
                            aobjArglist[0] = false;
                            comType.InvokeMember("Visible", System.Reflection.BindingFlags.SetProperty, null, wordApplicationClass, aobjArglist);
                            return CreateClassTypes.Wps;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            if (wordApplicationClass == null)
            {
                try
                {
                    // The last resort only attaches to an already running Word.Application and
                    // never starts one; starting is left to CreateApplicationClass.
                    wordApplicationClass = (Microsoft.Office.Interop.Word.ApplicationClass)System.Runtime.InteropServices.Marshal.GetActiveObject("Word.Application");
                    return CreateClassTypes.Office;
                }
                catch
                {
                }
            }
            return CreateClassTypes.None;
        }

        private void CheckComEnvironment()
        {
            // The second lookup is preferred and the first is its fallback. With neither path
            // found, the method returns without logging anything.
            string exePath = Com.Zenvelin.Utils.WordUtil.GetOfficeWpsInstallPath(true, "");
            string exeWPath = Com.Zenvelin.Utils.WordUtil.GetOfficeWpsInstallPath(false, "");
            if (string.IsNullOrEmpty(exeWPath))
            { 
                exeWPath = exePath;
            }
            if (string.IsNullOrEmpty(exeWPath))
            { 
                return;
            }
            exeWPath = "\"" + exeWPath + "\" /Automation";
            string comClass = "CLSID\\{000209FF-0000-0000-C000-000000000046}\\LocalServer32";
            string comClassExW6432 = @"Software\Classes\WOW6432Node\CLSID\{000209FF-0000-0000-C000-000000000046}\LocalServer32"; // hkcu
            string comClass2Wps = @"Software\Classes\WOW6432Node\CLSID\{000209FF-0000-4b30-A977-D214852036FF}\LocalServer32"; // hkcu, WPS写入的注册表是另一个

            // Each entry holds hive, registry view, subkey and a label for the log. Every subkey
            // is read in both the 32-bit and the 64-bit view.
            var reges = new System.Collections.Generic.List<Tuple<Microsoft.Win32.RegistryHive, Microsoft.Win32.RegistryView, string, string>>();
            reges.Add(new Tuple<Microsoft.Win32.RegistryHive, Microsoft.Win32.RegistryView, string, string>(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Registry32, comClass, "Office"));
            reges.Add(new Tuple<Microsoft.Win32.RegistryHive, Microsoft.Win32.RegistryView, string, string>(Microsoft.Win32.RegistryHive.ClassesRoot, Microsoft.Win32.RegistryView.Registry64, comClass, "Office"));
            reges.Add(new Tuple<Microsoft.Win32.RegistryHive, Microsoft.Win32.RegistryView, string, string>(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, comClassExW6432, "Office"));
            reges.Add(new Tuple<Microsoft.Win32.RegistryHive, Microsoft.Win32.RegistryView, string, string>(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64, comClassExW6432, "Office"));
            reges.Add(new Tuple<Microsoft.Win32.RegistryHive, Microsoft.Win32.RegistryView, string, string>(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry32, comClass2Wps, "Wps"));
            reges.Add(new Tuple<Microsoft.Win32.RegistryHive, Microsoft.Win32.RegistryView, string, string>(Microsoft.Win32.RegistryHive.CurrentUser, Microsoft.Win32.RegistryView.Registry64, comClass2Wps, "Wps"));

            foreach (var item in reges)
            {
                var regKey = Microsoft.Win32.RegistryKey.OpenBaseKey(item.Item1, item.Item2).OpenSubKey(item.Item3, false);
                if (regKey != null)
                { 
                    var regValue = regKey.GetValue("");
                    if (regValue != null)
                    {
                        // The default value is split on quotes and on /Automation, and empty
                        // pieces are dropped. So a value of "C:\dir\app.exe" /Automation gives
                        // C:\dir\app.exe as the first piece.
                        var splitValues = regValue.ToString().Split(new string[] { "/Automation", "\"" }, StringSplitOptions.RemoveEmptyEntries);
                        if (splitValues.Length > 0) 
                        { 
                            string registeredExe;
                            registeredExe = splitValues[0];
                            if (System.IO.File.Exists(registeredExe))
                            {
                                // 这里只进行输出，不进行更正（用户的问题命令行支持，因为有多个需要更正），当这里无功能差异，只是提醒服务器IT该电脑有问题，无法启动com
                                // 因为用更新修改可能需要修改多个，太麻烦了，直接提示IT修复，重新启动客户端即可。
                                Com.Zenvelin.Utils.LogUtil.Log.Info(string.Format("文档放映，com注册表信息：{0}，{1}，[{2}]路径存在, [{3}]", item.Item1, item.Item2, registeredExe, item.Item4));
                            }
                            else
                            { 
                                Com.Zenvelin.Utils.LogUtil.Log.Info(string.Format("文档放映，com注册表信息：{0}，{1}，[{2}]路径不存在, [{3}]", item.Item1, item.Item2, registeredExe, item.Item4));
                            }
                        }
                        else
                        { 
                            Com.Zenvelin.Utils.LogUtil.Log.Info(string.Format("文档放映，com注册表信息：{0}，{1}，没有获取到字符串, [{2}]", item.Item1, item.Item2, item.Item4));
                        }
                    }
                    else
                    { 
                        Com.Zenvelin.Utils.LogUtil.Log.Info(string.Format("文档放映，com注册表信息：{0}，{1}，默认值为null, [{2}]", item.Item1, item.Item2, item.Item4));
                    }
                }
                else
                { 
                    // A missing key is logged and the loop moves on to the next entry.
                    Com.Zenvelin.Utils.LogUtil.Log.Info(string.Format("文档放映，无com注册表[{0}，{1}], [{2}]", item.Item1, item.Item2, item.Item4));
                }
            }
        }

        /// <summary>
        /// Quits without saving, releases the COM reference and ignores any failure. The field is
        /// set to null even when Quit throws, so a dead server cannot block getting a new object.
        /// </summary>
        private void CloseApplication()
        {
            if (wordApplicationClass != null)
            { 
                try
                {
                    object missing = System.Reflection.Missing.Value;
                    object saveChanges = WdSaveOptions.wdDoNotSaveChanges;
                    wordApplicationClass.Quit(ref saveChanges, ref missing, ref missing);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(wordApplicationClass);
                }
                catch
                {
                }
                wordApplicationClass = null;
            }
        }
    }
}
