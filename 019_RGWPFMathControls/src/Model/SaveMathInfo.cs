namespace RG.WPF.Math.Controls.Model
{
    /// <summary>
    /// 网络画板卡片的保存信息：画板文件、访问码与截图
    /// </summary>
    public class SaveMathInfo
    {
        public SaveMathInfo()
        {
        }

        public SaveMathInfo(string code, int fileID)
        {
            Code = code;
            FileID = fileID;
        }

        public string Id { get; set; }
        public string Code { get; set; }
        public int FileID { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// 截图 PNG 的完整路径
        /// </summary>
        public string Path { get; set; }
    }
}
