/*
 * Holds the settings for one message window: its two message lines, caption, position, size,
 * owner, buttons, icon, display flags and the callbacks to run on a result, on an OK or Yes click,
 * or from a mouse hook.
 */
using System;
using System.Windows;

namespace Com.Zenvelin.Component.TipWindows
{
	public class MsgInfo
	{
		public string FirstMsg { get; set; }

		public string SecMsg { get; set; }

		/// <summary>
		/// NaN, not zero, is the default, so an unset height can be told apart from a real zero, as
		/// with Width and Height.
		/// </summary>
		public double SecLineHeight { get; set; } = double.NaN;

		public string Caption { get; set; }

		public double Top { get; set; }

		public double Left { get; set; }

		public IntPtr OwnerHandle { get; set; }

		public int ContentAlignment { get; set; } = 1;

		public MessageBoxButton BtnType { get; set; } = MessageBoxButton.OKCancel;

		public MessageBoxImage BIcon { get; set; } = MessageBoxImage.Asterisk;

		public Action<MessageBoxResult> ReturnAction { get; set; }

		public bool IsOverrideCloseButton { get; set; }

		public bool IsSetMouseHook { get; set; }

		public Action MouseHookAction { get; set; }

		/// <summary>
		/// 点击确定 (OK/Yes) 按钮时执行
		/// </summary>
		public Action ButtonOkClickedAction { get; set; }

		/// <summary>
		/// Backed by the private showtime field; it defaults to 0 and neither accessor checks the
		/// value.
		/// </summary>
		public int Showtime
		{
			get
			{
				return showtime;
			}
			set
			{
				showtime = value;
			}
		}

		public double Width { get; set; } = double.NaN;

		public double Height { get; set; } = double.NaN;

		public FrameworkElement Owner { get; set; }

		public bool IsShowIcon { get; set; }

		public bool IsShowDialog { get; set; } = true;

		public bool KeepTopmost { get; set; }

		public string OkContent { get; set; }

		public string CancleContent { get; set; }

		public double TxtMaxWitth { get; set; }

		public TextAlignment TxtTextAlignment { get; set; }

		/// <summary>
		/// The casts give 5 and 6, which are not named members of WPF's MessageBoxButton, so
		/// BtnType can carry these two extra button sets.
		/// </summary>
		public const MessageBoxButton Care = (MessageBoxButton)5;

		public const MessageBoxButton CareCancle = (MessageBoxButton)6;

		public int WindowType { get; set; }

		private int showtime;
	}
}
