/*
 * Hidden TextBox that takes keyboard focus for the custom text boxes of an edit line. Its brushes
 * are transparent and hit testing is off, so it only receives typed input while the visible box
 * draws the text. Focus places it over the target box in the edit line's coordinates and copies
 * the font size, text and caret or selection across.
 */
using RG.WPF.Chemist.Interfaces;
using RG.WPF.Chemist.Utils;
using Com.Zenvelin.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
namespace RG.WPF.Chemist.Controls
{
    public class TextInput : TextBox
    {
        EditLine _edit;
        public TextInput(EditLine edit)
        {
            _edit = edit;
            Background = Brushes.Transparent;
            Foreground = Brushes.Transparent;
            CaretBrush = Brushes.Transparent;
            BorderBrush = Brushes.Transparent;
            SelectionBrush = Brushes.Transparent;
            BorderThickness = new Thickness(0);
            IsHitTestVisible = false;//关闭tip 光标显示
            Reset();
        }

        /// <summary>
        /// Asks for half-width alphanumeric input. Each call assigns a new InputScope, replacing
        /// the previous one.
        /// </summary>
        public void Reset()
        {
            var inputScope = new InputScope();
            var name = new InputScopeName();
            name.NameValue = InputScopeNameValue.AlphanumericHalfWidth;//用于输入英文状态
            inputScope.Names.Add(name);
            this.InputScope = inputScope;
        }
        /// <summary>
        /// 选择后置焦点
        /// </summary>
        /// <param name="textBox"></param>
        public void Focus(ITextBox textBox)
        {
            // When this box already has focus, focus is dropped and set again so the focus change
            // happens anew.
            if (Keyboard.FocusedElement == this)
            {
                Keyboard.Focus(null);
            }
            Keyboard.Focus(this);
            LogUtil.Log.Debug("Keyboard Focused: " + Keyboard.FocusedElement);

            FontSize = textBox.FontSize;
            // Without an element only the font size is copied; position, text and caret stay as
            // they were.
            if (textBox.Element == null)
            {
                return;
            }
            var point = textBox.Element.TranslatePoint(default(Point), _edit);
            Canvas.SetLeft(this, point.X);
            Canvas.SetTop(this, point.Y);
            this.Text = textBox.Text;

            // A selection is copied when there is one; otherwise only the caret.
            if (textBox.SelectionLength > 0)
            {
                this.SelectionStart = textBox.SelectionStart;
                this.SelectionLength = textBox.SelectionLength;
            }
            else
            {
                this.CaretIndex = textBox.CaretIndex;
            }
        }
        /// <summary>
        /// 选择空的文本框后置焦点
        /// </summary>
        /// <param name="location"></param>
        /// <param name="fontsize"></param>
        public void Focus(Point location, double fontsize)
        {
            if (Keyboard.FocusedElement == this)
            {
                Keyboard.Focus(null);
            }
            Keyboard.Focus(this);
            LogUtil.Log.Debug("Keyboard Focused: " + Keyboard.FocusedElement);

            FontSize = fontsize;
            ElementUtil.UpdateLocation(this, location);
            // Only position, font size and caret are set here; Text is left unchanged.
            this.CaretIndex = 0;
        }
    }
}
