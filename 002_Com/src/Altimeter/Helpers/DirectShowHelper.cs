/*
 * Opens a named video input device through DirectShow to read or change its focus mode and its
 * brightness, contrast and saturation. Each public method lists the video input devices and takes
 * the first one whose name matches without regard to case. It binds that device to a filter and
 * queries the control interface it needs. The isSetting field is a busy flag shared by all three
 * operations: SetFocus and SetPrams give up at once while it is set, and IsFocusSupport first
 * polls for about a second. Errors are logged and become false, -1 or a silent return.
 */
using DirectShowLib;

using log4net;

using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;

namespace Altimeter.Helpers
{
    public class DirectShowHelper
    {
        /// <summary>
        /// Logger keyed to the declaring type, found by reflection when the instance is built; Log
        /// exposes it.
        /// </summary>
        readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        public ILog Log { get { return this.log; } }

        /// <summary>
        /// GetInterfaces creates new instances on every public call, overwriting the previous ones.
        /// </summary>
        private IFilterGraph2 graphBuilder = null;
        private ICaptureGraphBuilder2 captureGraphBuilder = null;

        /// <summary>
        /// Holds the focus control of the most recently opened device between calls.
        /// </summary>
        private IAMCameraControl cameraControl;

        /// <summary>
        /// Serializes device lookup and property access within one instance; the isSetting checks
        /// run before this lock is taken.
        /// </summary>
        private readonly object locker = new object();

        //亮度 0,对比度32，饱和度32


        const Int32 RGCamSaturation = 32,//饱和度
                     RGCamBrightness = 0,//亮度
                     RGCamContrast = 32;//对比度

        private void GetInterfaces()
        {
            this.graphBuilder = (IFilterGraph2)new FilterGraph();
            this.captureGraphBuilder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
        }

        /// <summary>
        /// Binds the device moniker straight to its IBaseFilter COM object, without adding it to a
        /// graph; callers cast the result to the control interface they need.
        /// </summary>
        private IBaseFilter SelectCaptureDevice(DsDevice device)
        {
            System.Guid filterGUID = typeof(IBaseFilter).GUID;

            object o;
            device.Mon.BindToObject(null, null, ref filterGUID, out o);

            return (IBaseFilter)o;
        }

        /// <summary>
        /// 判断摄像头是否支持对焦
        /// </summary>
        /// <param name="deviceName"></param>
        public Boolean IsFocusSupport(String deviceName)
        {
            Int32 index = 0;
            // Waits while another operation holds the busy flag, checking every 10 ms for at most
            // 100 rounds (about one second), then goes on even if the flag is still set.
            while (isSetting)
            {
                if (index >= 100)
                {
                    break;
                }
                index++;
                Thread.Sleep(10);
            }
            isSetting = true;
            IBaseFilter filter = null;
            // Listed before the try block, so a failure here reaches the caller without being
            // logged.
            DsDevice[] capDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            try
            {
                this.GetInterfaces();
                this.captureGraphBuilder.SetFiltergraph(this.graphBuilder);


                lock (this.locker)
                {
                    // ToLower on both sides makes the match ignore case; with duplicate names the
                    // first device wins, and a null deviceName throws into the catch, which
                    // returns false.
                    DsDevice key = capDevices.FirstOrDefault(p => p.Name.ToLower() == deviceName.ToLower());
                    if (key == null)
                    {
                        isSetting = false;
                        return false;
                    }
                    filter = SelectCaptureDevice(key);

                    // If the filter lacks IAMCameraControl this is null, the Get below throws, and
                    // the catch turns that into false.
                    this.cameraControl = (filter as IAMCameraControl);

                    Int32 controlValue;
                    CameraControlFlags controlFlags;


                    this.cameraControl.Get(CameraControlProperty.Focus, out controlValue, out controlFlags);
                    Log.Debug($"IsFocusSupport:Name:{deviceName},flag:{controlFlags}");
                    // A device that reports no focus flags counts as unsupported; the one exact
                    // name listed here is reported unsupported whatever its flags say.
                    if (controlFlags == CameraControlFlags.None || deviceName == "RG-IIB-HS1000E_V2")
                    {
                        isSetting = false;
                        return false;
                    }
                    else
                    {
                        isSetting = false;
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"IsFocusSupport:{ex}");
                isSetting = false;
                return false;
            }
        }

        public void SetFocus(String deviceName, Boolean isAutoFocus, Int32 value)
        {
            // Unlike IsFocusSupport this does not wait: a call made while the flag is held is
            // dropped silently.
            if (isSetting)
            {
                return;
            }
            isSetting = true;
            IBaseFilter filter = null;
            DsDevice[] capDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            try
            {
                this.GetInterfaces();
                this.captureGraphBuilder.SetFiltergraph(this.graphBuilder);


                lock (this.locker)
                {
                    DsDevice key = capDevices.FirstOrDefault(p => p.Name.ToLower() == deviceName.ToLower());
                    if (key == null)
                    {
                        isSetting = false;
                        return;
                    }
                    filter = SelectCaptureDevice(key);

                    this.cameraControl = (filter as IAMCameraControl);

                    Int32 minValue, maxValue, steppingDelta, defaultValue;
                    CameraControlFlags controlFlags;

                    this.cameraControl.GetRange(CameraControlProperty.Focus,
                        out minValue, out maxValue, out steppingDelta, out defaultValue, out controlFlags);

                    Int32 valueCurrent = 0;
                    // Both branches read the current focus position and write it back with only
                    // the flag changed, so the lens stays put and just the mode switches between
                    // Auto and Manual.
                    if (isAutoFocus)
                    {
                        cameraControl.Get(CameraControlProperty.Focus, out valueCurrent, out controlFlags);
                        Log.Debug($"设置手动对焦前，先获取到焦距：{valueCurrent}");
                        this.cameraControl.Set(DirectShowLib.CameraControlProperty.Focus, valueCurrent, DirectShowLib.CameraControlFlags.Auto);
                    }
                    else
                    {
                        cameraControl.Get(CameraControlProperty.Focus, out valueCurrent, out controlFlags);
                        Log.Debug($"设置取消对焦前，先获取到焦距：{valueCurrent}");
                        this.cameraControl.Set(DirectShowLib.CameraControlProperty.Focus, valueCurrent, DirectShowLib.CameraControlFlags.Manual);
                    }
                    Log.Debug($"SetFocus:Name:{deviceName},isAutoFocus:{isAutoFocus}");
                    isSetting = false;

                    // Releases the runtime callable wrapper so the driver's control object is not
                    // held until garbage collection.
                    Marshal.ReleaseComObject(this.cameraControl);
                }
            }
            catch (Exception ex)
            {
                isSetting = false;
                Log.Error($"SetFocus:{ex}");
            }
        }

        /// <summary>
        /// Busy flag shared by IsFocusSupport, SetFocus and SetPrams; each return and catch inside
        /// those methods clears it.
        /// </summary>
        Boolean isSetting = false;
        /// <summary>
        /// Returns the result of the last Set call made, or -1 when busy, when the device or
        /// IAMVideoProcAmp is missing, when no Set ran, or on an exception. For example, with
        /// brightness and contrast given, a brightness Set that returns 0 and a contrast GetRange
        /// that fails give 0.
        /// </summary>
        public Int32 SetPrams(String deviceName, Int32? brightnessValue = null, Int32? contrast = null, Int32? saturation = null, Boolean isDefault = true)
        {
            if (isSetting)
            {
                return -1;
            }
            isSetting = true;
            Int32 ret1 = -1;
            DsDevice[] capDevices = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice);
            try
            {

                this.GetInterfaces();
                this.captureGraphBuilder.SetFiltergraph(this.graphBuilder);


                lock (this.locker)
                {
                    DsDevice key = capDevices.FirstOrDefault(p => p.Name.ToLower() == deviceName.ToLower());
                    if (key == null)
                    {
                        Log.Debug($"找不到设备:{deviceName}");
                        isSetting = false;
                        return -1;
                    }
                    IBaseFilter Filter = SelectCaptureDevice(key);

                    IAMVideoProcAmp processAmp = Filter as IAMVideoProcAmp;

                    Int32 minValue, maxValue, steppingDelta;
                    Int32 defaultValue;
                    VideoProcAmpFlags capsFlag;
                    if (processAmp == null)
                    {
                        Log.Debug($"找不到IAMVideoProcAmp:{deviceName}");
                        isSetting = false;
                        return -1;
                    }


                    // A property is written only when its argument has a value; when isDefault is
                    // true, the driver's default from GetRange is written and the value passed in
                    // is ignored.
                    if (brightnessValue.HasValue)
                    {
                        //获取屏幕亮度值
                        Int32 hr = processAmp.GetRange(VideoProcAmpProperty.Brightness,
                            out minValue, out maxValue, out steppingDelta, out defaultValue, out capsFlag);
                        // An hr of 0 is S_OK; on any other result this property is skipped and
                        // ret1 keeps its earlier value. The capability flags from GetRange go
                        // straight back into Set.
                        if (hr == 0)
                        {
                            //处理后的屏幕亮度
                            Int32 newValBrightness = isDefault ? defaultValue : brightnessValue.Value;
                            //设置屏幕亮度
                            ret1 = processAmp.Set(VideoProcAmpProperty.Brightness, newValBrightness, capsFlag);
                        }
                    }


                    if (contrast.HasValue)
                    {
                        //获取屏幕对比度值
                        Int32 hr = processAmp.GetRange(VideoProcAmpProperty.Contrast,
                                                        out minValue, out maxValue, out steppingDelta, out defaultValue, out capsFlag);
                        if (hr == 0)
                        {
                            //处理后的屏幕对比度
                            Int32 newValContrast = isDefault ? defaultValue : contrast.Value;
                            //设置屏幕对比度
                            ret1 = processAmp.Set(VideoProcAmpProperty.Contrast, newValContrast, capsFlag);
                        }

                    }

                    if (saturation.HasValue)
                    {
                        //获取屏幕饱和度值
                        Int32 hr = processAmp.GetRange(VideoProcAmpProperty.Saturation,
                                                out minValue, out maxValue, out steppingDelta, out defaultValue, out capsFlag);
                        if (hr == 0)
                        {
                            //处理后的屏幕饱和度
                            Int32 newValSaturation = isDefault ? defaultValue : saturation.Value;
                            //设置屏幕饱和度
                            ret1 = processAmp.Set(VideoProcAmpProperty.Saturation, newValSaturation, capsFlag);
                        }

                    }

                    isSetting = false;
                    Marshal.ReleaseComObject(processAmp);
                }
                return ret1;
            }
            catch (Exception ex)
            {
                Log.Error($"{ex}" ?? "");
                isSetting = false;
                return -1;
            }
        }


        public  void SetDefaultCamPrams(String deviceName)
        {
            // isDefault keeps its default of true, so these constants only choose which three
            // properties are written; each gets the driver's own default, not 0, 32 and 32.
            SetPrams(deviceName, RGCamBrightness, RGCamContrast, RGCamSaturation);
        }
    }
}
