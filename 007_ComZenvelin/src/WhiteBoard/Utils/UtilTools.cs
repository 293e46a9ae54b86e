/*
 * Static helpers for the whiteboard. They cover de-duplicating with a comparer, registering the
 * .iwb file type, running work on the WPF dispatcher, capturing and cropping screen images,
 * turning angles into one of eight 45° sectors, computing point bounds, launching companion
 * executables, and finding stylus devices over a canvas. The methods share no state; each Bitmap
 * they return belongs to the caller.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Com.Zenvelin.Constant;
using Com.Zenvelin.Utils;
using Microsoft.Win32;
using PixelFormat = System.Drawing.Imaging.PixelFormat;
using Size = System.Drawing.Size;
using SystemInformation = System.Windows.Forms.SystemInformation;

namespace Com.Zenvelin.WhiteBoard.Utils {
    public static class UtilTools {
        /// <summary>
        /// 按比较函数去重, 相同的只保留第一个
        /// </summary>
        public static IEnumerable<T> Distinct<T>(this IEnumerable<T> source, Func<T, T, bool> comparer) {
            // Compares each item with all kept items, so the cost is quadratic. The result keeps
            // input order and is built at once rather than lazily. Example: [1,2,3,4] with
            // (a,b)=>a%2==b%2 gives [1,2].
            var result = new List<T>();
            foreach (var item in source) {
                if (!result.Exists(x => comparer(x, item))) {
                    result.Add(item);
                }
            }
            return result;
        }

        /// <summary>
        /// Registers .iwb under HKEY_CLASSES_ROOT with the ProgID "Exec", whose shell\open\command
        /// launches this executable with the opened file. Existing trees are deleted first so no
        /// stale subkeys remain. Writing there normally needs elevated rights; any exception is
        /// caught and not rethrown.
        /// </summary>
        public static void SaveReg() {
            try {
                string fileName = System.Windows.Forms.Application.ExecutablePath;
                string extension = ".iwb";
                // An empty subkey name opens HKEY_CLASSES_ROOT itself, writable.
                RegistryKey openSubKey = Registry.ClassesRoot.OpenSubKey("", writable: true);
                if (openSubKey.OpenSubKey(extension, writable: true) != null) {
                    openSubKey.DeleteSubKeyTree(extension);
                }
                openSubKey.CreateSubKey(extension);
                openSubKey.OpenSubKey(extension, writable: true).SetValue("", "Exec");
                if (openSubKey.OpenSubKey("Exec", writable: true) != null) {
                    openSubKey.DeleteSubKeyTree("Exec");
                }
                openSubKey.CreateSubKey("Exec");
                RegistryKey execKey = openSubKey.OpenSubKey("Exec", writable: true);
                execKey.CreateSubKey("shell");
                RegistryKey shellKey = execKey.OpenSubKey("shell", writable: true);
                shellKey.CreateSubKey("open");
                RegistryKey openKey = shellKey.OpenSubKey("open", writable: true);
                openKey.CreateSubKey("command");
                RegistryKey commandKey = openKey.OpenSubKey("command", writable: true);
                // Produces "<exe path>" "%1". The quotes keep paths with spaces whole, and Windows
                // replaces %1 with the opened file's path.
                string command = "\"" + fileName + "\" \"%1\"";
                commandKey.SetValue("", command);
            }
            catch (Exception ex) {
                Console.WriteLine("", ex);
            }
        }

        public static void RunCurrent(Action action) {
            // Replaces the calling thread's synchronization context with one bound to the WPF
            // application dispatcher. The Post then queues the action on the UI thread and returns
            // before it runs.
            SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(System.Windows.Application.Current.Dispatcher));
            SynchronizationContext.Current.Post(delegate
            {
                action();
            }, null);
        }

        /// <summary>
        /// Defaults to the whole virtual screen across all monitors, whose origin can be negative.
        /// The area's top-left is copied to the bitmap's 0,0.
        /// </summary>
        public static Bitmap GetScreenSnapshot(System.Drawing.Rectangle? prc = null) {
            if (!prc.HasValue) {
                prc = SystemInformation.VirtualScreen;
            }

            System.Drawing.Rectangle rect = prc.Value;
            Bitmap bitmap = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap)) {
                graphics.CopyFromScreen(rect.X, rect.Y, 0, 0, new Size(rect.Width, rect.Height), CopyPixelOperation.SourceCopy);
            }

            return bitmap;
        }

        public static Bitmap GetScreenSnapshot(System.Drawing.Rectangle? prc = null, GraphicsPath graphicsPath = null) {
            if (!prc.HasValue)
            {
                prc = SystemInformation.VirtualScreen;
            }

            System.Drawing.Rectangle rect = prc.Value;
            Bitmap bitmap = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(bitmap)) {
                graphics.CopyFromScreen(rect.X, rect.Y, 0, 0, new Size(rect.Width, rect.Height), CopyPixelOperation.SourceCopy);
            }

            // Path coordinates are taken in the bitmap's own space, relative to the captured
            // area's top-left. Pixels outside the path stay transparent in the new ARGB bitmap.
            if (graphicsPath != null) {
                Bitmap clippedBitmap = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
                using (Graphics clippedGraphics = Graphics.FromImage(clippedBitmap)) {
                    if (graphicsPath != null) {
                        Region region = new Region(graphicsPath);
                        clippedGraphics.SetClip(region, CombineMode.Replace);
                    }

                    clippedGraphics.DrawImage(bitmap, 0, 0);
                }
                return clippedBitmap;
            }
            return bitmap;
        }

        /// <summary>
        /// Crops an existing bitmap. The rectangle is read in that bitmap's pixel coordinates and
        /// becomes the result's 0,0 origin.
        /// </summary>
        public static Bitmap GetScreenSnapshot(Bitmap bitmap, System.Drawing.Rectangle? prc = null) {
            if (!prc.HasValue) {
                prc = SystemInformation.VirtualScreen;
            }

            System.Drawing.Rectangle rect = prc.Value;
            Bitmap croppedBitmap = new Bitmap(rect.Width, rect.Height, PixelFormat.Format32bppArgb);
            using (Graphics graphics = Graphics.FromImage(croppedBitmap)) {
                graphics.DrawImage(bitmap, 0, 0, rect, GraphicsUnit.Pixel);
            }
            return croppedBitmap;
        }

        /// <summary>
        /// Copies the region's pixels from the snapshot into a new bitmap the same size as the
        /// region. A null snapshot yields null.
        /// </summary>
        public static BitmapSource CopyFromScreenSnapshot(Bitmap screenSnapshot, Rect region) {
            System.Drawing.Rectangle source = region.ToRectangle();
            System.Drawing.Rectangle destRect = new System.Drawing.Rectangle(0, 0, source.Width, source.Height);
            source.Size = destRect.Size;
            if (screenSnapshot != null) {
                Bitmap bitmap = new Bitmap(source.Width, source.Height, PixelFormat.Format32bppArgb);
                using (Graphics graphics = Graphics.FromImage(bitmap)) {
                    graphics.DrawImage(screenSnapshot, destRect, source, GraphicsUnit.Pixel);
                }
                return bitmap.ToBitmapSource();
            }
            return null;
        }

        /// <summary>
        /// 获取旋转后偏移arc值。
        /// </summary>

        public static int GetRoateValue(double angleOffset = 0.0) {
            angleOffset = (2.0 * Math.PI + angleOffset) % (2.0 * Math.PI);
            return (int)Math.Floor((angleOffset + Math.PI / 8.0) / (Math.PI / 4.0)) % 8;
        }

        /// <summary>
        /// Degrees are converted to radians first. Example: 200° gives (200+22.5)/45 ≈ 4.94, so
        /// sector 4.
        /// </summary>
        public static int GetAngleValue(double angleOffset = 0.0) {
            return GetRoateValue(angleOffset * Math.PI / 180.0);
        }

        /// <summary>
        /// Returns the diagonal of the points' bounding box, not the path length. Example: (0,0)
        /// and (3,4) give 5. Fewer than two points return 1.0, not 0.
        /// </summary>
        public static double GetLength(this List<System.Windows.Point> points) {
            if (points.Count < 2) {
                return 1.0;
            }

            System.Windows.Rect pointsBound = GetPointsBound(points);
            return Math.Sqrt(pointsBound.Width * pointsBound.Width + pointsBound.Height * pointsBound.Height);
        }

        /// <summary>
        /// The first point seeds both corners, and union makes the result non-empty so later points
        /// only widen them. An empty list yields a zero-size Rect at 0,0, not Rect.Empty; one point
        /// yields a zero-size Rect at that point.
        /// </summary>
        public static System.Windows.Rect GetPointsBound(List<System.Windows.Point> points) {
            System.Windows.Point topLeft = new System.Windows.Point(0.0, 0.0);
            System.Windows.Point bottomRight = default(System.Windows.Point);
            System.Windows.Rect result = System.Windows.Rect.Empty;
            for (int i = 0; i < points.Count; i++) {
                System.Windows.Point p = points[i];
                if (result.IsEmpty) {
                    result.Union(p);
                    topLeft = p;
                    bottomRight = p;
                    continue;
                }

                topLeft.X = Math.Min(p.X, topLeft.X);
                topLeft.Y = Math.Min(p.Y, topLeft.Y);
                bottomRight.X = Math.Max(p.X, bottomRight.X);
                bottomRight.Y = Math.Max(p.Y, bottomRight.Y);
            }
            result = new System.Windows.Rect(topLeft, bottomRight);
            return result;
        }

        public static bool CheckDoubleValueIsLegal(this double value) {
            // False for NaN, positive and negative infinity; true for every finite value.
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        /// <summary>
        /// Runs the action once after the delay on the calling thread's dispatcher; the timer stops
        /// itself on its first tick. A null action starts no timer. The calling thread needs a
        /// running dispatcher for Tick to fire.
        /// </summary>
        public static void DelayExecute(TimeSpan delay, Action actionToExecute) {
            if (actionToExecute == null) {
                return;
            }

            DispatcherTimer timer = new DispatcherTimer {
                Interval = delay
            };
            timer.Tick += delegate {
                timer.Stop();
                actionToExecute();
            };
            timer.Start();
        }

        /// <summary>
        /// Looks for the timer executable in the local folder, then in the install directory. If
        /// neither has it, the ArgumentException thrown is caught and logged here, so callers never
        /// see a failure.
        /// </summary>
        public static void StartWelroTra(string argv = "") {
            Process process = null;
            try {
                var WelroTraPath = Path.Combine(Constants.LocalFolder, "计时器.exe");
                if (!File.Exists(WelroTraPath)) {
                    LogUtil.Log.Error($"LoadingThreadAsync LoginApp Path Not Exists: {WelroTraPath}");
                    var installMateLuncherDirectory = Constants.InstallMateLuncherDirectory;
                    if (string.IsNullOrEmpty(installMateLuncherDirectory)) {
                        throw new ArgumentException("计时器程序不存在");
                    }
                    WelroTraPath = Path.Combine(installMateLuncherDirectory, "计时器.exe");
                    if (!File.Exists(WelroTraPath)) {
                        LogUtil.Log.Error($"LoadingThreadAsync LoginApp Path From Registry Not Exists: {WelroTraPath}");
                        throw new ArgumentException("计时器程序不存在");
                    }
                }
                process = new Process {
                    StartInfo = new ProcessStartInfo(WelroTraPath) {
                        Arguments = argv,
                        UseShellExecute = false,
                    }
                };
                process.EnableRaisingEvents = true;
                if (!process.Start()) {
                    LogUtil.Log.Info("StartWelroTra Open Fail");
                    return;
                }
                LogUtil.Log.Info($"StartWelroTra process.Handle: {process.Handle}");
                var hWnd = process.Handle;
                NativeMethods.SetForegroundWindow(process.Handle);
                NativeMethods.ShowWindowAsync(process.Handle, 1);
                NativeMethods.SetForegroundWindow(process.Handle);
            }
            catch (Exception ex) {
                process = null;
                LogUtil.Log.Error("LoadingThreadAsync", ex);
            }
        }

        public static void StartMainSourceWindow(string argv = "", bool reStart = false) {
            Process process = null;
            try {
                Process[] instances = null;
                if (reStart == false) {
                    // Passes the name without ".exe" to the running-instance lookup.
                    instances = BasicUtil.RunningInstance(Path.GetFileNameWithoutExtension("VelriVan.exe"));
                }
                // Launches only when reStart is true or the lookup returned null. The search order
                // is the same as above: local folder first, then the install directory.
                if (reStart || instances == null) {
                    var filePath = Path.Combine(Constants.LocalFolder, "VelriVan.exe");
                    if (File.Exists(filePath) == false) {
                        LogUtil.Log.Error($"LoadingThreadAsync LoginApp Path Not Exists: {filePath}");
                        var installMateLuncherDirectory = Constants.InstallMateLuncherDirectory;
                        if (string.IsNullOrEmpty(installMateLuncherDirectory)) {
                            throw new ArgumentException("白板程序不存在");
                        }
                        filePath = Path.Combine(installMateLuncherDirectory, "VelriVan.exe");
                        if (File.Exists(filePath) == false) {
                            LogUtil.Log.Error($"LoadingThreadAsync LoginApp Path From Registry Not Exists: {filePath}");
                            throw new ArgumentException("白板程序不存在");
                        }
                    }

                    process = new Process {
                        StartInfo = new ProcessStartInfo(filePath) {
                            Arguments = argv,
                            UseShellExecute = false,
                        }
                    };
                    process.EnableRaisingEvents = true;
                    if (!process.Start()) {
                        LogUtil.Log.Info("StartMainSourceWindow Open Fail");
                        return;
                    }
                    LogUtil.Log.Info($"StartMainSourceWindow process.Handle: {process.Handle}");
                    var hWnd = process.Handle;
                    NativeMethods.SetForegroundWindow(process.Handle);
                    NativeMethods.ShowWindowAsync(process.Handle, 1);
                    NativeMethods.SetForegroundWindow(process.Handle);
                }
            }
            catch (Exception ex) {
                process = null;
                LogUtil.Log.Error("LoadingThreadAsync", ex);
            }
        }

        /// <summary>
        /// Visits every stylus device of every tablet. It keeps those whose target is a 2D or 3D
        /// visual whose WhiteBoardCanvas ancestor is the given element by reference. With no match
        /// the list is empty.
        /// </summary>
        public static List<StylusDevice> StylusOver(IInputElement target) {
            List<StylusDevice> list = new List<StylusDevice>();
            TabletDeviceCollection tabletDevices = Tablet.TabletDevices;
            for (int i = 0; i < tabletDevices.Count; i++) {
                TabletDevice tabletDevice = tabletDevices[i];
                for (int j = 0; j < tabletDevice.StylusDevices.Count; j++) {
                    StylusDevice stylusDevice = tabletDevice.StylusDevices[j];
                    if (stylusDevice.Target != null && (stylusDevice.Target is System.Windows.Media.Visual || stylusDevice.Target is System.Windows.Media.Media3D.Visual3D)) {
                        if (ControlsTool.FindVisualParent<WhiteBoardCanvas>(stylusDevice.Target as DependencyObject, true) == target) {
                            list.Add(stylusDevice);
                        }
                    }
                }
            }
            return list;
        }
    }
}
