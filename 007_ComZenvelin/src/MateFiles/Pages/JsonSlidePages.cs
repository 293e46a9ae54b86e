/*
 * SlidePages subtype marked for Newtonsoft opt-in serialization; its LoadString override, like the
 * base one, does nothing.
 */
namespace Com.Zenvelin.MateFiles.Pages
{
    #region using

    using System;

    using Newtonsoft.Json;

    #endregion using

    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class JsonSlidePages : SlidePages
    {
        #region 构造函数

        public JsonSlidePages() {}

        #endregion

        #region 方法

        public override void LoadString(string strJsonValue) {}

        #endregion
    }
}
