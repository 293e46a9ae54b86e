using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Shapes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Windows.Media;

namespace Com.Zenvelin.MateFiles.Texts
{
    /// <summary>
    /// 文字基元: 文字内容 (字符串与 Tbreak 换行) 和字体属性, 按字体颜色填充绘制
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class FontAtom : Shape
    {
        /// <summary>
        /// 测量出的文本宽高
        /// </summary>
        protected double textWidth;
        protected double textHeight;

        private readonly List<object> strArray = new List<object>();

        public override ShapeType Name => ShapeType.fontAtom;

        /// <summary>
        /// 文字内容: 每行一个字符串, 行间为 Tbreak
        /// </summary>
        public List<object> StrArray => strArray;

        /// <summary>
        /// 正在文本框中编辑
        /// </summary>
        public bool IsEditing { get; set; }

        [JsonProperty("font")]
        public FontAttr FontAttr
        {
            get => AtomAttr.FontAttr;
            set => AtomAttr.FontAttr = value;
        }

        public override void OnRender(DrawingContext drawingContext)
        {
            if (!Dirty)
            {
                return;
            }
            drawingContext.PushTransform(PageTransform);
            drawingContext.PushTransform(AtomAttr.GetTransform());
            if (FontAttr.Fill != null && FontAttr.Fill != Brushes.Transparent)
            {
                drawingContext.DrawRectangle(FontAttr.Fill, null, Bound);
            }
            drawingContext.DrawGeometry(FontAttr.Color, null, Geometry);
            drawingContext.Pop();
            drawingContext.Pop();
            Dirty = false;
        }
    }
}
