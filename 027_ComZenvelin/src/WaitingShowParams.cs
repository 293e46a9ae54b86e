/*
 * Carries the options for showing a waiting indicator: an owner element, the message text, two
 * brush names, a completion callback and a flag that starts as true. The plain properties store
 * and return values unchanged, while the two brush getters add fallbacks.
 */
using System;
using System.Windows;
using System.Windows.Media;

namespace Com.Zenvelin
{

    public class WaitingShowParams
    {
        FrameworkElement owner;
        string mes = "加载中...";
        /// <summary>
        /// Brush names are kept as strings, and both getters below substitute these same defaults
        /// for null or empty values, so the names can never be cleared, unlike Mes, which returns
        /// null if set to null.
        /// </summary>
        string brush = "RG.Brushes.Mask.Deep";
        string textBrush = "Brushes.Basic.White";
        Action callback;
        bool runDispaster = true;
        public FrameworkElement Owner
        {
            get { return owner; }
            set { owner = value; }
        }
        public string Mes
        {
            get { return mes; }
            set { mes = value; }
        }
        public Action Callback
        {
            get { return callback; }
            set { callback = value; }
        }
        public string Brush
        {
            get
            {
                if (string.IsNullOrEmpty(brush))
                {
                    return "RG.Brushes.Mask.Deep";
                }
                return brush;
            }
            set { brush = value; }
        }
        public string TextBrush
        {
            get
            {
                if(string.IsNullOrEmpty(textBrush))
                {
                    return "Brushes.Basic.White";
                }
                return textBrush;
            }
            set { textBrush = value; }
        }
        public bool RunDispaster
        {
            get { return runDispaster; }
            set { runDispaster = value; }
        }
    }
}
