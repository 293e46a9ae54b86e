using System.IO;

namespace RG.WPF.Toolkit.Properties
{
    /// <summary>
    /// 嵌入的计时器提示音
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// 倒计时剩 10 秒
        /// </summary>
        internal static UnmanagedMemoryStream timer_down_ten
        {
            get { return GetStream("timer_down_ten.wav"); }
        }

        /// <summary>
        /// 倒计时结束
        /// </summary>
        internal static UnmanagedMemoryStream timer_down_over
        {
            get { return GetStream("timer_down_over.wav"); }
        }

        private static UnmanagedMemoryStream GetStream(string name)
        {
            return (UnmanagedMemoryStream)typeof(Resources).Assembly.GetManifestResourceStream("RG.WPF.Toolkit.Resources." + name);
        }
    }
}
