/*
 * A text shape type with no behaviour of its own beyond reporting ShapeType.textarea; everything
 * else comes from FontAtom.
 */
using Com.Zenvelin.MateFiles.Attributes;
using Com.Zenvelin.MateFiles.Pages;
using Com.Zenvelin.MateFiles.Shapes;
using Com.Zenvelin.MateFiles.Texts;
using Com.Zenvelin.Utils;
using log4net;
using System.Windows;
using System.Windows.Automation.Provider;

namespace Com.Zenvelin.MateFiles.Texts
{
    public class TextArea : FontAtom
    {
        public override ShapeType Name
        {
            get { return ShapeType.textarea; }
        }
    }
}
