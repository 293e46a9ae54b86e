using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System;

namespace Com.Zenvelin.AiApi.Model
{
    public class OcrContent
    {
        [JsonProperty("img")]
        public object Image { get; set; }

        [JsonProperty("txt")]
        public string Text { get; set; }

        [JsonProperty("result")]
        public string Result { get; set; }

        /// <summary>
        /// Serialized as the member name, such as "Circle", not the number.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        [JsonProperty("type")]
        public AIType Type { get; set; }

        [JsonProperty("info")]
        public string Info { get; set; }

        /// <summary>
        /// Kept as raw JSON because its shape is not fixed here.
        /// </summary>
        [JsonProperty("SaveECDict")]
        public JObject SaveECDict { get; set; }
    }

    /// <summary>
    /// Values below 1000 are text and content categories, 1000 and above are shapes; the Dev entries
    /// pair with the shape of the same name.
    /// </summary>
    public enum AIType
    {
        Symbols = 1, //符号
        Number = 2, //数字
        ChineseNot14 = 3, //不存在14笔的汉字
        Chinese14 = 4, //14笔以下的汉字
        EnglishInDb = 5, //录入的单词
        EnglishNotInDb = 6, //未录入的单词
        Pinyin = 7, //录入的拼音
        ChineseEnglishAndNumber = 8, //录入的常用中英文词
        ChineseAndEnglish = 9, //中英文混合
        Hanzi = 10, //汉字
        Word = 11, //词语
        English = 12, //英文
        Shape = 13, //图形
        Chart = 14, //图表
        Formula = 15, //公式
        FreeWriting = 16, //自由书写
        MathSketchPad = 17, //数学画板
        PptSwitchPage = 18, //ppt-切换页面

        Cone = 1000,//圆锥体 
        ConeDev = 1001,//前台圆锥体
        Cube = 1002, //正方体
        CubeDev = 1003, //前台正方体
        Circle = 1004, //圆
        Cylinder = 1005, //圆柱体
        CylinderDev = 1006, //前台圆柱体
        Polygon = 1007, //多边形
        Quadrilateral = 1008, //四边形
        Sphere = 1009,  //球
        Triangle = 1010, //三角形
        Wedge = 1011, //长方体
        Cuboid = Wedge,
        PentagonalPrism = 1012 //五棱柱
    }
}
