/*
 * Pairs a JSON string with an Image and holds nothing else.
 */
using Com.Zenvelin.MateFiles.Shapes;

namespace Com.Zenvelin.WhiteBoard
{
    internal class SubjectToolTempThumbClass
    {
        public string Json;
        public Image Image;
    }
}
