/*
 * Holds a text label, its position and whether it sits at the top; Clone copies all four values
 * into a new instance.
 */
namespace RG.WPF.Chemist.Models
{
    public class RBridge
    {
        public bool IsTop { get; set; }

        public string Text { get; set; }

        public double Left { get; set; }

        public double Top { get; set; }

        public RBridge Clone()
        {
            return new RBridge()
            {
                IsTop = IsTop,
                Text = Text,
                Left = Left,
                Top = Top
            };
        }
    }
}
