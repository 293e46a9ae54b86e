namespace RG.WPF.Math.Controls.Model
{
    /// <summary>
    /// 分类下的一个网络画板资源，按 GetAssortsResource 应答的 response.content.data 解析
    /// </summary>
    public class ResourceModel
    {
        /// <summary>
        /// 资源（画板文件）ID，即 netpad 页面的 fileID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 资源标题
        /// </summary>
        public string Heading { get; set; }
    }
}
