using System.Collections.Generic;
using Com.Zenvelin.SQLite.Model;

namespace RG.WPF.Chinese.Model
{
    /// <summary>
    /// 汉字卡片保存的信息（JSON），Path 为卡片截图 png
    /// </summary>
    public class SaveCharacterInfo
    {
        public string Id { get; set; }

        public string Path { get; set; }

        /// <summary>
        /// 每个格子的字信息，空格子为 null
        /// </summary>
        public List<CharacterInfo> Characters { get; set; } = new List<CharacterInfo>();
    }
}
