using System;

namespace Com.Zenvelin.Constant
{
    /// <summary>
    /// Hardware and OS details of the running machine, kept as strings.
    /// </summary>
    public class PlatformInfo
    {
        /// <summary>
        /// 运行设备唯一标识 DeviceId
        /// </summary>
        public string DeviceId
        {
            // Joins UUID and MAC with "-", e.g. "abc" and "00-11" give "abc-00-11"; a null part
            // leaves that side empty.
            get
            {
                return this.UUID + "-" + this.MacAddress;
            }
        }

        /// <summary>
        /// 侧板版本号
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// 操作系统名称
        /// </summary>
        public string Caption { get; set; }

        /// <summary>
        /// 硬盘序列号
        /// </summary>
        public string SerialNumber { get; set; }

        /// <summary>
        /// 操作系统安装目录
        /// </summary>
        public string SystemDirectory { get; set; }

        /// <summary>
        /// 操作系统平台
        /// </summary>
        public string OSArchitecture { get; set; }

        /// <summary>
        /// 操作系统的用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 操作系统安装日期
        /// </summary>
        public string InstallDate { get; set; }

        /// <summary>
        /// 操作系统所有者的组织机构
        /// </summary>
        public string Organization { get; set; }

        /// <summary>
        /// 大屏端的uuid
        /// </summary>
        public string UUID { get; set; }

        /// <summary>
        /// 操作系统，如：Microsoft .NET CLR 4.0.30319.42000
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///  处理器名称
        /// </summary>
        public string ProcessorName { get; set; }

        /// <summary>
        ///  核心数
        /// </summary>
        public string NumberOfCores { get; set; }

        /// <summary>
        ///  处理器ID
        /// </summary>
        public string ProcessorId { get; set; }

        /// <summary>
        /// 显卡名称
        /// </summary>
        public string VideoControllerName { get; set; }

        /// <summary>
        /// 物理内存容量
        /// </summary>
        public string PhysicalMemoryCapacity { get; set; }

        /// <summary>
        /// 物理内存总量
        /// </summary>
        public string TotalPhysicalMemory { get; set; }

        /// <summary>
        /// 磁盘驱动器容量
        /// </summary>
        public string DiskDriveSize { get; set; }

        /// <summary>
        /// 磁盘驱动器型号
        /// </summary>
        public string DiskDriveModel { get; set; }

        /// <summary>
        /// Mac地址
        /// </summary>
        public string MacAddress { get; set; }

        /// <summary>
        /// IPv4地址列表
        /// </summary>
        public string IPAddress { get; set; }

        /// <summary>
        /// 主板序列号
        /// </summary>
        public string BaseBoardSerialNumber { get; set; }

        /// <summary>
        ///  BIOS版本
        /// </summary>
        public string[] BIOSVersion { get; set; }

        /// <summary>
        /// BIOS序列号
        /// </summary>
        public string BIOSSerialNumber { get; set; }

        /// <summary>
        /// CPU说明
        /// </summary>
        public string CPU { get; set; }

        /// <summary>
        /// 内存情况
        /// </summary>
        public string Memory { get; set; }

        /// <summary>
        /// 系统盘情况
        /// </summary>
        public string SystemDisk { get; set; }

        /// <summary>
        /// PC端已开机情况
        /// </summary>
        public string RunTime { get; set; }

        /// <summary>
        /// 主机系统RW情况
        /// </summary>
        public string RWDisk { get; set; }

        /// <summary>
        /// USB触控FR模块VID
        /// </summary>
        public string USBTouchVID { get; set; }

        /// <summary>
        /// USB触控FR模块PID
        /// </summary>
        public string USBTouchPID { get; set; }

        /// <summary>
        /// 是否为电容屏
        /// </summary>
        public bool IsCapacitiveScreen
        {
            // Matches exact uppercase hex text, so "314c" in lowercase gives false; only the two
            // listed VID/PID pairs count.
            get
            {
                return (this.USBTouchVID == "314C" && this.USBTouchPID == "0002")
                    || (this.USBTouchVID == "0457" && this.USBTouchPID == "0817");
            }
        }

        /// <summary>
        /// 是否为双边红外
        /// </summary>
        public bool IsDoubleSideInfrared
        {
            // True for one VID/PID pair only, with the same exact-text matching as the capacitive
            // check.
            get
            {
                return this.USBTouchVID == "2FE9" && this.USBTouchPID == "5403";
            }
        }

        /// <summary>
        /// 主机端的nclient
        /// </summary>
        public string OpsSn { get; set; }
    }
}
