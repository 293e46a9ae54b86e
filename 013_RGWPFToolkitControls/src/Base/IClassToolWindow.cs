namespace RG.WPF.Toolkit.Base
{
    /// <summary>
    /// 课堂工具窗口
    /// </summary>
    public interface IClassToolWindow
    {
        /// <summary>
        /// 取消并关闭工具
        /// </summary>
        void Cancel();
    }
}
