// 版本信息模型：版本接口(GetAppFilePage)的返回内容，登录程序(038)与PPT插件(041)共用这一份
using System;
using Com.Zenvelin;
using Newtonsoft.Json;
using log4net;

namespace Com.Zenvelin.Login.DataModel
{
    /// <summary>
    /// Plain data holder for app version details that round-trips through Newtonsoft.Json. Only
    /// Version renames its JSON key. The other properties keep their C# names under default
    /// serializer settings.
    /// </summary>
    public class AppVersion : LogObject
    {
        private string appType;

        private string appVersion;

        private string fileAddress;

        private long fileSize;

        private long id;

        private bool isLatest;

        private string md5;

        private long modifiedDate;

        private string remark;
        private string name;
        private string fullPath;
        private bool isNeedUpdate;

        /// <summary>
        /// Overridden only to add JsonIgnore, so the inherited logger is left out of the JSON. The
        /// getter just returns base.Log.
        /// </summary>
        [JsonIgnore]
        public override ILog Log => base.Log;

        public string AppType { get => appType; set => appType = value; }

        /// <summary>
        /// Version maps to the JSON key "appVersion", the same name as its backing field. Changing
        /// this attribute changes the wire format both programs read.
        /// </summary>
        [JsonProperty(PropertyName = "appVersion")]
        public string Version { get => appVersion; set => appVersion = value; }

        public string FileAddress { get => fileAddress; set => fileAddress = value; }

        public long FileSize { get => fileSize; set => fileSize = value; }

        public long Id { get => id; set => id = value; }

        public bool IsLatest { get => isLatest; set => isLatest = value; }

        public string Md5 { get => md5; set => md5 = value; }

        public long ModifiedDate { get => modifiedDate; set => modifiedDate = value; }

        public string Remark { get => remark; set => remark = value; }

        public string Name { get => name; set => name = value; }

        /// <summary>
        /// FullName is backed by the field fullPath. Its JSON key stays "FullName".
        /// </summary>
        public string FullName { get => fullPath; set => fullPath = value; }

        public bool IsNeedUpdate { get => isNeedUpdate; set => isNeedUpdate = value; }
        /// <summary>
        /// The public parameterless constructor lets Newtonsoft.Json create instances when
        /// deserializing.
        /// </summary>
        public AppVersion()
        {
        }

        public override string ToString()
        {
            // Logging an instance prints its JSON form, with every property except the ignored
            // Log.
            return JsonConvert.SerializeObject(this);
        }
    }
}
