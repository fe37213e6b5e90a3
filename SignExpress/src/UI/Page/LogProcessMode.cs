namespace SignExpress.UI.Page
{
	/// <summary>
	/// 記錄處理 mode 旗標，有 Email、SaveToLocal
	/// </summary>
	public enum LogProcessMode
	{
		/// <summary>
		/// The values are fixed at 0 and 1. Email is the default.
		/// </summary>
		Email		= 0,	// Email之設定
		SaveToLocal	= 1		// SaveToLocal之設定
	}
}
