/*
 * Keeps the state restored on the next start: a camera device ID, the last page index, a zoom
 * transform per page and a page-to-file map. Because of the opt-in setting, only members marked
 * JsonProperty are serialized. Save writes this instance as JSON, by default to
 * Constants.ParameterRecord. Load reads a given file and returns a new instance, leaving the one
 * it is called on untouched.
 */
using System.Collections.Generic;
using System.IO;
using Com.Zenvelin.AppInteraction.Models;
using Com.Zenvelin.Constant;
using Com.Zenvelin.AppInteraction.Dictionaries;
using Com.Zenvelin.Utils;
using Newtonsoft.Json;

namespace Altimeter.Models {
    /// <summary>
    ///     关闭前参数，
    ///     在关闭应用时会将必要的参数写入本地文件，下次初始化的时候读取上次退出参数
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class LastCloseParams {
        [JsonProperty] public string CamDeviceID { get; set; }

        /// <summary>
        /// 上次关闭保存的页码引索
        /// </summary>
        [JsonProperty]
        public int LastPageIndex { get; set; }

        /// <summary>
        /// Created on first read, so the getter never returns null, even after the setter was given
        /// null.
        /// </summary>
        private Dictionary<int, PageTransform> photoTransforms = null;

        /// <summary>
        /// 每页缩放信息
        /// </summary>
        [JsonProperty]
        public Dictionary<int, PageTransform> PhotoTransforms {
            get {
                if (photoTransforms == null) {
                    photoTransforms = new Dictionary<int, PageTransform>();
                }
                return photoTransforms;
            }
            set { photoTransforms = value; }
        }
        private Dictionary<int,string> photoMap = null;

        /// <summary>
        /// 缓存的页码文件信息
        /// </summary>
        [JsonProperty]
        public Dictionary<int,string> PhotoMap {
            get {
                if (photoMap == null) {
                    photoMap = new Dictionary<int, string>();
                }
                return photoMap;
            }
            set {
                photoMap = value;
            }
        }

    /// <summary>
    ///     保存参数信息
    /// </summary>
    public void Save(string fileName = null)
    {
      // A null or empty name falls back to the shared default record path.
      if (string.IsNullOrEmpty(fileName))
      {
        fileName = Constants.ParameterRecord;
      }

      var json = JsonConvert.SerializeObject(this);
      FileUtil.WriteFile(fileName, json, null);
    }

    /// <summary>
    ///     加载指定文件
    /// </summary>
    public LastCloseParams Load(string fileName = null)
    {
      // Unlike Save, Load has no default path, so a null or empty name gives null, as does a
      // missing file.
      if (string.IsNullOrEmpty(fileName))
        return null;

      if (!File.Exists(fileName))
        return null;

      using (var fs = new FileStream(fileName, FileMode.Open))
      {
        using (var sr = new StreamReader(fs))
        {
          var content = sr.ReadToEnd();
          // Malformed JSON throws from DeserializeObject rather than returning null.
          return JsonConvert.DeserializeObject<LastCloseParams>(content);
        }
      }
    }
  }
}
