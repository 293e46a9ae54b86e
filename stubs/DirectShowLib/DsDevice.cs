// Plain stand-in for DirectShowLib's device enumeration (DirectShow is not served): no video input device is
// listed, since no camera can be reached through this stand-in.
using System;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib
{
    /// <summary>
    /// A capture device: its friendly name and the moniker that binds it to its filter
    /// </summary>
    public class DsDevice : IDisposable
    {
        public IMoniker Mon { get; private set; }

        public string Name { get; private set; }

        public DsDevice(IMoniker mon, string name)
        {
            Mon = mon;
            Name = name;
        }

        /// <summary>
        /// Devices of a filter category; the stand-in has none
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            return new DsDevice[0];
        }

        public void Dispose()
        {
            Mon = null;
        }
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11d0-BD3B-00A0C911CE86");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00AA00389B71");
    }

    public static class MediaSubType
    {
        public static readonly Guid RGB24 = new Guid("e436eb7d-524f-11ce-9f53-0020af0ba770");
    }

    public static class FormatType
    {
        public static readonly Guid VideoInfo = new Guid("05589f80-c356-11ce-bf01-00aa0055595a");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
    }
}
