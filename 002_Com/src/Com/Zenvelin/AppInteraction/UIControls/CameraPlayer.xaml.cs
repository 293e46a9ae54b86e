using Altimeter.Helpers;
using Altimeter.UIControls;
using Com.Zenvelin.AppInteraction.Dictionaries;
using Com.Zenvelin.AppInteraction.Models;
using Com.Zenvelin.Constant;
using Com.Zenvelin.WhiteBoard;
using DirectShowLib;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Windows.Devices.Enumeration;

namespace Com.Zenvelin.AppInteraction.UIControls
{
    /// <summary>
    /// CameraPlayer.xaml 的交互逻辑：摄像头取景、拍照、照片页显示
    /// </summary>
    public partial class CameraPlayer : UserControl, ISampleGrabberCB
    {
        private readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly DirectShowHelper directShowHelper = new DirectShowHelper();

        private readonly object frameLocker = new object();

        private IFilterGraph2 graph;
        private string playingId;
        private string playingName;
        private int frameWidth;
        private int frameHeight;
        private int frameStride;
        private byte[] frameBuffer;
        private bool framePending;
        private WriteableBitmap frame;

        public CameraPlayer()
        {
            InitializeComponent();
            GlobalProperty.Instance.CameraWin = this;
            // 主窗口监视照片目录(用户删除照片时同步删除页)，目录须先存在
            Directory.CreateDirectory(Constants.ShowcasePhotoPathforUser);
            msgCamera.RestartCameraAction = async () => await StartCapturePreviewAsync(false, true);
        }

        #region 属性

        /// <summary>
        /// 摄像头列表
        /// </summary>
        public List<DeviceInformation> Devices { get; private set; } = new List<DeviceInformation>();

        /// <summary>
        /// 当前摄像头在列表中的位置
        /// </summary>
        public int CurrentDevice { get; set; }

        public string CurrentDeviceID { get; set; }

        /// <summary>
        /// 是否在取景
        /// </summary>
        public bool IsPlaying { get; set; }

        /// <summary>
        /// 是否在用高拍仪取景
        /// </summary>
        public bool IsShowcasePlaying => IsPlaying && IsShowcase(playingName);

        /// <summary>
        /// 是否正在打开摄像头
        /// </summary>
        public bool IsOperating { get; private set; }

        /// <summary>
        /// 是否正在拍照
        /// </summary>
        public bool IsScaning { get; private set; }

        /// <summary>
        /// 是否在显示照片
        /// </summary>
        public bool IsPhoto => Photo.Visibility == Visibility.Visible;

        /// <summary>
        /// 是否按上次关闭的参数恢复
        /// </summary>
        public bool IsLoadLastParam { get; set; }

        /// <summary>
        /// 显示照片时切换了摄像头，返回取景时重新打开
        /// </summary>
        public bool ChangeCamInShowPhto { get; set; }

        /// <summary>
        /// 当前页(0 为取景页)
        /// </summary>
        public int CurrentPageIndex { get; set; }

        /// <summary>
        /// 手动旋转的角度
        /// </summary>
        public double UnAiRotation { get; private set; }

        /// <summary>
        /// 自动矫正的角度，没有矫正时为0
        /// </summary>
        public double CurrentModifyAngle { get; set; }

        /// <summary>
        /// 每页照片的旋转缩放，键为页码
        /// </summary>
        public Dictionary<int, PageTransform> PhotoTransforms { get; set; } = new Dictionary<int, PageTransform>();

        public WhiteBoardCanvas WhiteBoardCanvas { get; set; }

        /// <summary>
        /// 拍照完成，sender 为照片页的缩略图文件名(展台目录下"Thums_"加照片名)
        /// </summary>
        public event EventHandler CapturePhotoEnd;

        #endregion

        #region 取景

        /// <summary>
        /// 更新摄像头列表
        /// </summary>
        public async Task UpdateWebCarema()
        {
            var devices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
            Devices = devices.ToList();
        }

        /// <summary>
        /// Opens the chosen camera and shows its picture. A new device, a restart or a logout reopens the device even
        /// if it already plays; isReIni picks the device saved at the last close; after a return from a photo the
        /// device is reopened when it was changed meanwhile. No preview starts while a photo is shown, and with no
        /// camera the "no camera" message is shown.
        /// </summary>
        public async Task StartCapturePreviewAsync(bool isNewDevice = false, bool isRestart = false, bool isReIni = false, bool isLogout = false, bool isReturn = false)
        {
            if (IsPhoto || IsOperating)
            {
                return;
            }
            IsOperating = true;
            try
            {
                await UpdateWebCarema();
                if (Devices.Count < 1)
                {
                    await StopPreview(true);
                    msgCamera.ShowMsg(CameraPlayerMsgControl.CameraPlayerMsgTypes.UnExist);
                    return;
                }
                if (isReIni)
                {
                    string lastId = IsLoadLastParam ? GlobalProperty.Instance.LastParams.CamDeviceID : GlobalProperty.Instance.GetConfig("DeviceKey");
                    int lastIndex = Devices.FindIndex(p => p.Id == lastId);
                    if (lastIndex >= 0)
                    {
                        CurrentDevice = lastIndex;
                    }
                }
                if (CurrentDevice < 0 || CurrentDevice >= Devices.Count)
                {
                    CurrentDevice = Math.Max(0, Devices.FindIndex(p => IsShowcase(p.Name)));
                }
                DeviceInformation device = Devices[CurrentDevice];
                bool reopen = isNewDevice || isRestart || isLogout || (isReturn && ChangeCamInShowPhto);
                if (IsPlaying && !reopen && device.Id == playingId)
                {
                    return;
                }
                ChangeCamInShowPhto = false;
                await StopPreview(false);
                CurrentDeviceID = device.Id;
                log.Debug("StartCapturePreviewAsync:" + device.Name);
                await Task.Run(() => OpenDevice(device.Name));
                playingId = device.Id;
                playingName = device.Name;
                IsPlaying = true;
                msgCamera.ShowMsg(CameraPlayerMsgControl.CameraPlayerMsgTypes.None);
            }
            catch (Exception ex)
            {
                log.Error("StartCapturePreviewAsync", ex);
                await StopPreview(true);
                ShowFailMsg(ex);
            }
            finally
            {
                IsOperating = false;
            }
        }

        /// <summary>
        /// 停止取景
        /// </summary>
        /// <param name="isClear">是否清除画面</param>
        public async Task StopPreview(bool isClear = false)
        {
            IFilterGraph2 playing = graph;
            graph = null;
            IsPlaying = false;
            playingId = null;
            playingName = null;
            if (playing != null)
            {
                await Task.Run(() =>
                {
                    ((IMediaControl)playing).Stop();
                    Marshal.ReleaseComObject(playing);
                });
            }
            if (isClear)
            {
                frame = null;
                PhotoShow.Source = null;
            }
        }

        /// <summary>
        /// Builds the capture graph: the device's filter into a sample grabber that hands each RGB24 frame to
        /// BufferCB. A failing step throws its HRESULT.
        /// </summary>
        private void OpenDevice(string name)
        {
            DsDevice device = DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice).FirstOrDefault(p => p.Name == name);
            if (device == null)
            {
                throw new COMException("找不到设备:" + name, unchecked((int)MediaCaptureFailCode.UnExist));
            }
            IFilterGraph2 newGraph = (IFilterGraph2)new FilterGraph();
            ICaptureGraphBuilder2 builder = (ICaptureGraphBuilder2)new CaptureGraphBuilder2();
            Marshal.ThrowExceptionForHR(builder.SetFiltergraph(newGraph));
            Marshal.ThrowExceptionForHR(newGraph.AddSourceFilterForMoniker(device.Mon, null, device.Name, out IBaseFilter source));

            ISampleGrabber grabber = (ISampleGrabber)new SampleGrabber();
            AMMediaType media = new AMMediaType { majorType = MediaType.Video, subType = MediaSubType.RGB24, formatType = FormatType.VideoInfo };
            Marshal.ThrowExceptionForHR(grabber.SetMediaType(media));
            Marshal.ThrowExceptionForHR(newGraph.AddFilter((IBaseFilter)grabber, "Grabber"));
            IBaseFilter renderer = (IBaseFilter)new NullRenderer();
            Marshal.ThrowExceptionForHR(newGraph.AddFilter(renderer, "Renderer"));
            Marshal.ThrowExceptionForHR(builder.RenderStream(PinCategory.Capture, MediaType.Video, source, (IBaseFilter)grabber, renderer));

            media = new AMMediaType();
            Marshal.ThrowExceptionForHR(grabber.GetConnectedMediaType(media));
            VideoInfoHeader header = (VideoInfoHeader)Marshal.PtrToStructure(media.formatPtr, typeof(VideoInfoHeader));
            DsUtils.FreeAMMediaType(media);
            lock (frameLocker)
            {
                frameWidth = header.BmiHeader.Width;
                frameHeight = Math.Abs(header.BmiHeader.Height);
                // RGB24 rows are padded to 4 bytes
                frameStride = (frameWidth * 3 + 3) & ~3;
                frameBuffer = new byte[frameStride * frameHeight];
            }
            grabber.SetBufferSamples(false);
            grabber.SetOneShot(false);
            grabber.SetCallback(this, 1);
            Marshal.ThrowExceptionForHR(((IMediaControl)newGraph).Run());
            graph = newGraph;
            if (IsShowcase(name))
            {
                directShowHelper.SetDefaultCamPrams(name);
            }
        }

        public int SampleCB(double SampleTime, IMediaSample pSample)
        {
            return 0;
        }

        /// <summary>
        /// A frame from the grabber's thread: rows arrive bottom-up and are stored top-down; at most one frame
        /// waits for the UI thread.
        /// </summary>
        public int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen)
        {
            lock (frameLocker)
            {
                if (frameBuffer == null || BufferLen < frameBuffer.Length)
                {
                    return 0;
                }
                for (int row = 0; row < frameHeight; row++)
                {
                    Marshal.Copy(pBuffer + (frameHeight - 1 - row) * frameStride, frameBuffer, row * frameStride, frameStride);
                }
                if (framePending)
                {
                    return 0;
                }
                framePending = true;
            }
            Dispatcher.BeginInvoke(new Action(ShowFrame));
            return 0;
        }

        private void ShowFrame()
        {
            lock (frameLocker)
            {
                framePending = false;
                if (graph == null)
                {
                    return;
                }
                if (frame == null || frame.PixelWidth != frameWidth || frame.PixelHeight != frameHeight)
                {
                    frame = new WriteableBitmap(frameWidth, frameHeight, 96, 96, PixelFormats.Bgr24, null);
                    PhotoShow.Source = frame;
                }
                frame.WritePixels(new Int32Rect(0, 0, frameWidth, frameHeight), frameBuffer, frameStride, 0);
            }
        }

        /// <summary>
        /// HRESULT of a failed open to the message shown
        /// </summary>
        private void ShowFailMsg(Exception ex)
        {
            switch ((MediaCaptureFailCode)unchecked((uint)ex.HResult))
            {
                case MediaCaptureFailCode.Occupation:
                    msgCamera.ShowMsg(CameraPlayerMsgControl.CameraPlayerMsgTypes.Occupation, "CameraOccupied", MessageBoxImage.Exclamation);
                    break;
                case MediaCaptureFailCode.NotAccess:
                    msgCamera.ShowMsg(CameraPlayerMsgControl.CameraPlayerMsgTypes.NotAccess, "CameraNotAccess", MessageBoxImage.Exclamation);
                    break;
                default:
                    msgCamera.ShowMsg(CameraPlayerMsgControl.CameraPlayerMsgTypes.UnExist);
                    break;
            }
        }

        private static bool IsShowcase(string name)
        {
            return name == "RG-IIB-HS1000E" || name == "RG-IIB-HS1000E_V2";
        }

        /// <summary>
        /// 自动对焦开关
        /// </summary>
        public void EnableAutoFocus(bool isAutoFocus)
        {
            string name = playingName;
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            Task.Run(() =>
            {
                if (directShowHelper.IsFocusSupport(name))
                {
                    directShowHelper.SetFocus(name, isAutoFocus, 0);
                }
            });
        }

        /// <summary>
        /// 取景旋转
        /// </summary>
        /// <param name="angle">角度</param>
        /// <param name="isAdd">true 在当前角度上旋转，false 转到该角度</param>
        public void RoateAngle(double angle, bool isAdd = true)
        {
            rt.Angle = isAdd ? (rt.Angle + angle) % 360 : angle;
            UnAiRotation = rt.Angle;
        }

        /// <summary>
        /// 取景缩放，比例在 1 到 3 之间
        /// </summary>
        public void Scal(double scaleX, double scaleY)
        {
            st.ScaleX = Math.Max(1, Math.Min(3, st.ScaleX + scaleX));
            st.ScaleY = Math.Max(1, Math.Min(3, st.ScaleY + scaleY));
        }

        /// <summary>
        /// 画面(取景或照片)的像素大小
        /// </summary>
        public void GetDrawSize(out double width, out double height)
        {
            BitmapSource source = (IsPhoto ? Photo.Source : PhotoShow.Source) as BitmapSource;
            width = source?.PixelWidth ?? PhotoShow.ActualWidth;
            height = source?.PixelHeight ?? PhotoShow.ActualHeight;
        }

        #endregion

        #region 拍照与照片页

        /// <summary>
        /// Saves the current frame, turned as it is shown, as a jpeg in the showcase folder, with a copy in the user's
        /// photo folder and one as the page's thumbnail ("Thums_" + name), and raises CapturePhotoEnd with the
        /// thumbnail's name.
        /// </summary>
        public async Task CapturePhoto()
        {
            if (!IsPlaying || frame == null)
            {
                return;
            }
            IsScaning = true;
            try
            {
                WriteableBitmap shot = frame.Clone();
                shot.Freeze();
                BitmapSource turned = shot;
                int quarter = ((int)Math.Round(rt.Angle / 90) % 4 + 4) % 4;
                if (quarter != 0)
                {
                    turned = new TransformedBitmap(shot, new RotateTransform(quarter * 90));
                    turned.Freeze();
                }
                string name = DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".jpeg";
                string photo = Path.Combine(Constants.ShowcaseDirPath, name);
                string thumbs = Path.Combine(Constants.ShowcaseDirPath, "Thums_" + name);
                await Task.Run(() =>
                {
                    Directory.CreateDirectory(Constants.ShowcasePhotoPathforUser);
                    JpegBitmapEncoder encoder = new JpegBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(turned));
                    using (FileStream stream = File.Create(photo))
                    {
                        encoder.Save(stream);
                    }
                    File.Copy(photo, Path.Combine(Constants.ShowcasePhotoPathforUser, name), true);
                    File.Copy(photo, thumbs, true);
                });
                CapturePhotoEnd?.Invoke(thumbs, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                log.Error("CapturePhoto", ex);
            }
            finally
            {
                IsScaning = false;
            }
        }

        /// <summary>
        /// Shows the photo of a page with its transform and stops the preview. path is the page's thumbnail
        /// ("Thums_" + name, drawn with the page's ink); the photo itself, the name after the first '_' in the
        /// showcase folder, is shown, or the thumbnail when the photo is gone.
        /// </summary>
        public async Task DisplayPhoto(string path, int index)
        {
            string name = Path.GetFileName(path ?? "");
            string photo = name.IndexOf('_') < 0 ? path : Path.Combine(Constants.ShowcaseDirPath, name.Substring(name.IndexOf('_') + 1));
            if (!File.Exists(photo))
            {
                photo = path;
            }
            await StopPreview(false);
            CurrentPageIndex = index;
            Photo.Source = string.IsNullOrEmpty(photo) || !File.Exists(photo) ? null : await Task.Run(() => LoadImage(photo));
            PageTransform transform = PhotoTransforms.TryGetValue(index, out PageTransform pageTransform) ? pageTransform : new PageTransform { Scale = 1 };
            photoScale.ScaleX = transform.Scale;
            photoScale.ScaleY = transform.Scale;
            photoRotate.Angle = transform.RotateAngle;
            ChangePicShowVisibilty(true);
        }

        /// <summary>
        /// The file is read at once and not kept open, so the photo can still be deleted.
        /// </summary>
        private static BitmapImage LoadImage(string path)
        {
            BitmapImage image = new BitmapImage();
            using (FileStream stream = File.OpenRead(path))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// 切换显示照片或取景
        /// </summary>
        public void ChangePicShowVisibilty(bool isShowPic)
        {
            Photo.Visibility = isShowPic ? Visibility.Visible : Visibility.Collapsed;
            PhotoShow.Visibility = isShowPic ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// 清除显示的照片
        /// </summary>
        public void StopDisplayPic()
        {
            Photo.Source = null;
        }

        /// <summary>
        /// 回到取景页
        /// </summary>
        public void ReCoverPage()
        {
            CurrentPageIndex = 0;
        }

        /// <summary>
        /// 新会话：清除旋转缩放和照片页
        /// </summary>
        public void InitUI()
        {
            rt.Angle = 0;
            UnAiRotation = 0;
            st.ScaleX = 1;
            st.ScaleY = 1;
            PhotoTransforms = new Dictionary<int, PageTransform>();
            CurrentPageIndex = 0;
            ChangeCamInShowPhto = false;
        }

        /// <summary>
        /// A page was deleted: the pages after it move down one place in the page transforms and in the session's
        /// photo map, whose keys are page numbers.
        /// </summary>
        public void DeletePage(int index)
        {
            RemovePage(PhotoTransforms, index);
            Dictionary<int, string> photoMap = GlobalProperty.Instance.LastParams.PhotoMap;
            lock (photoMap)
            {
                RemovePage(photoMap, index);
            }
            if (CurrentPageIndex > index)
            {
                CurrentPageIndex--;
            }
        }

        private static void RemovePage<T>(Dictionary<int, T> pages, int index)
        {
            pages.Remove(index);
            foreach (int key in pages.Keys.Where(p => p > index).OrderBy(p => p).ToList())
            {
                pages[key - 1] = pages[key];
                pages.Remove(key);
            }
        }

        /// <summary>
        /// 页的缩略图路径(展台目录下"Thums_"加照片名)，没有时为null
        /// </summary>
        public string GetSlideThumbsPath(int index)
        {
            return GlobalProperty.Instance.LastParams.PhotoMap.TryGetValue(index, out string thumbs) ? thumbs : null;
        }

        #endregion
    }
}
