/*
 * A button that types its Key through KeyboardHelper.Type when any mouse button is pressed on it.
 * The default key is Key.A.
 */
using RG.WPF.Toolkit.Controls.Helper;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace RG.WPF.Toolkit.Controls
{
    public class KeypadButton : Button
    {
        /// <summary>
        /// 此键对应的按键
        /// </summary>
        public Key Key
        {
            get { return (Key)GetValue(KeyProperty); }
            set { SetValue(KeyProperty, value); }
        }

        public KeypadButton()
        {

        }

        public static readonly DependencyProperty KeyProperty = DependencyProperty.Register("Key", typeof(Key), typeof(KeypadButton),
            new PropertyMetadata(Key.A));

        /// <summary>
        /// Typing happens on preview mouse-down. The base handler is not called, so the key is sent
        /// at press time.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            KeyboardHelper.Type(Key);
        }
    }
}
