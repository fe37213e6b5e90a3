using ZennoLix.Time;

namespace ZennoLix.Time
{
	/// <summary>
	/// 時間片彼此的關係。
	/// </summary>
	public enum WeekTimeSlotRelation
	{
		/// <summary>
		/// 較小。
		/// </summary>
		Less,

		/// <summary>
		/// 重疊。
		/// </summary>
		Overlap,

		/// <summary>
		/// 較大。
		/// </summary>
		Greater
	}
}
