// Plain stand-in for DirectShowLib's filter graph interfaces and coclasses (DirectShow is not served): the graph
// members the callers use. The graph holds no filters and plays nothing; a call that would need a device answers
// E_NOTIMPL.
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    public interface IBaseFilter
    {
    }

    public interface IFilterGraph2
    {
        int AddFilter(IBaseFilter pFilter, string pName);

        int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter);
    }

    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IFilterGraph2 pfg);

        int RenderStream(Guid pCategory, Guid pType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer);
    }

    public interface IMediaControl
    {
        int Run();

        int Stop();
    }

    public class FilterGraph : IFilterGraph2, IMediaControl
    {
        private const int E_NOTIMPL = unchecked((int)0x80004001);

        public int AddFilter(IBaseFilter pFilter, string pName)
        {
            return E_NOTIMPL;
        }

        public int AddSourceFilterForMoniker(IMoniker pMoniker, IBindCtx pCtx, string lpcwstrFilterName, out IBaseFilter ppFilter)
        {
            ppFilter = null;
            return E_NOTIMPL;
        }

        public int Run()
        {
            return E_NOTIMPL;
        }

        public int Stop()
        {
            return 0;
        }
    }

    public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
    {
        public int SetFiltergraph(IFilterGraph2 pfg)
        {
            return 0;
        }

        public int RenderStream(Guid pCategory, Guid pType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer)
        {
            return unchecked((int)0x80004001);
        }
    }

    public class NullRenderer : IBaseFilter
    {
    }

    public interface IMediaSample
    {
    }

    public interface ISampleGrabberCB
    {
        int SampleCB(double SampleTime, IMediaSample pSample);

        int BufferCB(double SampleTime, IntPtr pBuffer, int BufferLen);
    }

    public interface ISampleGrabber
    {
        int SetOneShot(bool OneShot);

        int SetMediaType(AMMediaType pmt);

        int GetConnectedMediaType(AMMediaType pmt);

        int SetBufferSamples(bool BufferThem);

        int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback);
    }

    public class SampleGrabber : ISampleGrabber, IBaseFilter
    {
        public int SetOneShot(bool OneShot)
        {
            return 0;
        }

        public int SetMediaType(AMMediaType pmt)
        {
            return 0;
        }

        public int GetConnectedMediaType(AMMediaType pmt)
        {
            return unchecked((int)0x80040209);
        }

        public int SetBufferSamples(bool BufferThem)
        {
            return 0;
        }

        public int SetCallback(ISampleGrabberCB pCallback, int WhichMethodToCallback)
        {
            return 0;
        }
    }

    [StructLayout(LayoutKind.Sequential)]
    public class AMMediaType
    {
        public Guid majorType;
        public Guid subType;
        public bool fixedSizeSamples;
        public bool temporalCompression;
        public int sampleSize;
        public Guid formatType;
        public IntPtr unkPtr;
        public int formatSize;
        public IntPtr formatPtr;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct BitmapInfoHeader
    {
        public int Size;
        public int Width;
        public int Height;
        public short Planes;
        public short BitCount;
        public int Compression;
        public int ImageSize;
        public int XPelsPerMeter;
        public int YPelsPerMeter;
        public int ClrUsed;
        public int ClrImportant;
    }

    [StructLayout(LayoutKind.Sequential)]
    public class VideoInfoHeader
    {
        public DsRect SrcRect;
        public DsRect TargetRect;
        public int BitRate;
        public int BitErrorRate;
        public long AvgTimePerFrame;
        public BitmapInfoHeader BmiHeader;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct DsRect
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }

    public static class DsUtils
    {
        /// <summary>
        /// Frees the format block of a media type
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mediaType)
        {
            if (mediaType != null && mediaType.formatPtr != IntPtr.Zero)
            {
                Marshal.FreeCoTaskMem(mediaType.formatPtr);
                mediaType.formatPtr = IntPtr.Zero;
                mediaType.formatSize = 0;
            }
        }
    }
}
