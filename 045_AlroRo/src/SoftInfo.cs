namespace AlroRo
{
    /// <summary>
    /// 软件信息
    /// </summary>
    public class SoftInfo
    {
        /// <summary>
        /// 软件名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 进程名称
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// 转字符串，以 " , " 结尾，RunningProcessChangeEventArgs 在其后接上是否运行
        /// </summary>
        public override string ToString()
        {
            return "SoftInfo : " + Name + " , " + ProcessName + " , ";
        }
    }
}
