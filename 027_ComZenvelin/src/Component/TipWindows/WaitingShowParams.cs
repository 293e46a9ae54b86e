/*
 * Carries the options for WaitingBox.Show: owner element, message, completion callback, resource
 * keys for the backdrop and text brushes, and a RunDispaster flag. The getters for the two brush
 * keys never return null or empty.
 */
using System;

namespace Com.Zenvelin.Component.TipWindows
{
    public class WaitingShowParams
    {
        private System.Windows.FrameworkElement owner;
        private Action callback;
        public System.Windows.FrameworkElement Owner
        {
            get
            {
                return owner;
            }
            set
            {
                owner = value;
            }
        }
        /// <summary>
        /// Defaults to the same loading message that WaitingBox.Show uses.
        /// </summary>
        string mes = "加载中...";
        public string Mes
        {
            get
            {
                return mes;
            }
            set
            {
                mes = value;
            }
        }
        public Action Callback
        {
            get
            {
                return callback;
            }
            set
            {
                callback = value;
            }
        }
        private string brush = "RG.Brushes.Mask.Deep";
        public string Brush
        {
            get
            {
                // Null or empty falls back to the default key, so assigning null restores the
                // default instead of passing null on.
                if (string.IsNullOrEmpty(brush))
                {
                    return "RG.Brushes.Mask.Deep";
                }
                return brush;
            }
            set
            {
                brush = value;
            }
        }
        private string textBrush = "Brushes.Basic.White";
        public string TextBrush
        {
            get
            {
                if (string.IsNullOrEmpty(textBrush))
                {
                    return "Brushes.Basic.White";
                }
                return textBrush;
            }
            set
            {
                textBrush = value;
            }
        }
        bool runDispaster = true;
        public bool RunDispaster
        {
            get
            {
                return runDispaster;
            }
            set
            {
                runDispaster = value;
            }
        }
    }
}
