namespace ZennoLix.Panda
{
	/// <summary>
	/// 系統使用授權對話窗。
	/// </summary>
	public interface ILicenseDialog
	{
		/// <summary>
		/// 取得或設定 COA。
		/// </summary>
		string Coa
		{
			// Carries the COA the user typed. The entry dialogs below return true for confirm and
			// false for cancel, so read this value only after a true result.
			get; set;
		}

		/// <summary>
		/// 關閉對話窗。
		/// </summary>
		void Close();

		/// <summary>
		/// 顯示「正在連線」。
		/// </summary>
		void ShowConnecting();

		/// <summary>
		/// 顯示 COA 輸入窗。
		/// </summary>
		/// <returns>true - 確定；false - 取消。</returns>
		bool ShowEnterCoa();

		/// <summary>
		/// 顯示 COA 輸入窗之伺服器錯誤。
		/// </summary>
		/// <returns>true - 確定；false - 取消。</returns>
		bool ShowEnterCoaWithServerError();

		/// <summary>
		/// 顯示 COA 輸入窗之 COA 格式錯誤。
		/// </summary>
		/// <returns>true - 確定；false - 取消。</returns>
		bool ShowEnterCoaWithCoaInvalidError();

		/// <summary>
		/// 顯示 COA 輸入窗之 COA 已登錄錯誤。
		/// </summary>
		/// <returns>true - 確定；false - 取消。</returns>
		bool ShowEnterCoaWithCoaRegisteredError();
	}
}
