/*
 * Holds the settings for one message box request as plain mutable fields: two message texts, a
 * caption, the button set and icon, a screen position, an owner element, text width and alignment,
 * button labels, and close-button and mouse-hook options. No property validates or transforms its
 * value, so every getter returns exactly what was last set or the field default.
 */
using System;
using System.Windows;

namespace Com.Zenvelin.MyMessage
{
    public class MsgInfo
    {
        private string firstMsg;
        private string secMsg;
        private string caption;
        /// <summary>
        /// Defaults to OK plus Cancel buttons with the asterisk icon when the caller sets nothing.
        /// </summary>
        private MessageBoxButton btnType = MessageBoxButton.OKCancel;
        private MessageBoxImage bIcon = MessageBoxImage.Asterisk;
        /// <summary>
        /// Both constants cast integers that are not among the members defined by the WPF
        /// MessageBoxButton enumeration, so only code that checks for these constants can act on
        /// them, and standard handling will not recognise them.
        /// </summary>
        public const MessageBoxButton Care = (MessageBoxButton)5;
        public const MessageBoxButton CareCancle = (MessageBoxButton)6;

        /// <summary>
        /// These stay at zero unless set, as does the width below, while the alignment defaults to
        /// TextAlignment.Left.
        /// </summary>
        private double top;
        private double left;
        private double txtMaxWitth;
        private FrameworkElement owner;
        private TextAlignment txtTextAlignment;
        private bool isOverrideCloseButton = false;

        private string okContent;
        private string cancleContent;

        public string FirstMsg
        {
            get { return firstMsg; }
            set { firstMsg = value; }
        }
        public string SecMsg
        {
            get { return secMsg; }
            set { secMsg = value; }
        }
        public string Caption
        {
            get { return caption; }
            set { caption = value; }
        }

        public double Top
        {
            get { return top; }
            set { top = value; }
        }

        public double Left
        {
            get { return left; }
            set { left = value; }
        }

        public bool IsOverrideCloseButton
        {
            get { return isOverrideCloseButton; }
            set { isOverrideCloseButton = value; }
        }
        public bool IsSetMouseHook { get; set; }
        public Action MouseHookAction { get; set; }
        public FrameworkElement Owner
        {
            get { return owner; }
            set { owner = value; }
        }
        public MessageBoxButton BtnType
        {
            get
            {
                return btnType;
            }
            set
            {
                btnType = value;
            }
        }
        public MessageBoxImage BIcon
        {
            get
            {
                return bIcon;
            }
            set
            {
                bIcon = value;
            }
        }

        public string OkContent { get { return okContent; } set { okContent = value; } }

        public string CancleContent { get { return cancleContent; } set { cancleContent = value; } }

        public double TxtMaxWitth
        {
            get { return txtMaxWitth; }
            set { txtMaxWitth = value; }
        }

        public TextAlignment TxtTextAlignment
        {
            get { return txtTextAlignment; }
            set { txtTextAlignment = value; }
        }
    }
}
