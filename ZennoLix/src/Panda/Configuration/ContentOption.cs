namespace ZennoLix.Panda.Configuration
{
	/// <summary>
	/// 選項用途。
	/// </summary>
	public enum ContentOption
	{
		/// <summary>
		/// 播送時間。
		/// </summary>
		Duration,

		/// <summary>
		/// 視訊與圖片調整。
		/// </summary>
		Fit,

		/// <summary>
		/// 文字效果。
		/// </summary>
		TextEffect,

		/// <summary>
		/// 場景轉換。
		/// </summary>
		Transition,

		/// <summary>
		/// 文字轉小工具。
		/// </summary>
		TextToWidget
	}
}
