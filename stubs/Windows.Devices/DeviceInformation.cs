// Plain stand-in for WinRT's Windows.Devices.Enumeration.DeviceInformation (WinRT is not referenced here): the
// members 002's CameraPlayer calls. A camera is a device: no device is listed, so the caller shows its own
// "no camera" state.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Devices.Enumeration
{
    public enum DeviceClass
    {
        All = 0,
        AudioCapture = 1,
        AudioRender = 2,
        PortableStorageDevice = 3,
        VideoCapture = 4
    }

    public sealed class DeviceInformation
    {
        public string Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The devices of a class; the stand-in has none
        /// </summary>
        public static Task<IReadOnlyList<DeviceInformation>> FindAllAsync(DeviceClass deviceClass)
        {
            return Task.FromResult<IReadOnlyList<DeviceInformation>>(new DeviceInformation[0]);
        }
    }
}
