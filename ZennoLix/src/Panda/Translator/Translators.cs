namespace ZennoLix.Panda.Translator
{
	public enum CacheControl
	{
		Cache,
		NoCache
	}

	/// <summary>
	/// 轉譯介面。
	/// </summary>
	public interface ITranslator
	{
		/// <summary>
		/// The result is returned through the out parameter, kept separate from orig.
		/// </summary>
		void Translate(Task.Schedule orig, out Task.Schedule trans, TranslationArgu e);
	}

	public enum TextConvent
	{
		/// <summary>
		/// 影像。
		/// </summary>
		Image,

		/// <summary>
		/// 小工具。
		/// </summary>
		Widget
	}

	/// <summary>
	/// Internal; the lower-case names are used as they stand.
	/// </summary>
	internal enum convert_size_type
	{
		original,
		by_w,
		by_h,
		crop_w,
		crop_h
	}
}
