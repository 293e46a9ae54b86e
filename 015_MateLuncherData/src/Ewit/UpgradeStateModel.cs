using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace MateLuncher.Data.Ewit
{
    /// <summary>
    /// 升级或读取升级状态
    /// </summary>
   public class UpgradeStateModel
    {
        /// <summary>
        /// 升级状态1:---成功，-1：失败 0：升级中,-1：post文件异常 -2：md5校验不通过
        /// </summary>
        public int upgrade_status { get; set; }
    }
}
