using System;
using System.Windows;

namespace ZennoLix.Sign.UI.Controls
{
	/// <summary>
	/// TimePickerValueChangeEventArgs 定義當時間輸入框之值有改變時所傳遞的參數。
	/// </summary>
	public class TimePickerValueChangeEventArgs : RoutedEventArgs
	{
		/// <summary>
		/// 取得或設定舊的時間值
		/// </summary>
		public TimeSpan? OldTime { get; set; }

		/// <summary>
		/// 取得或設定新的時間值
		/// </summary>
		public TimeSpan? NewTime { get; set; }

		/// <summary>
		/// 初始化 TimePickerValueChangeEventArgs 物件
		/// </summary>
		public TimePickerValueChangeEventArgs(RoutedEvent routEvent, object sender)
			: base(routEvent, sender)
		{
		}
	}
}
