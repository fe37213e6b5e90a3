namespace W3C.Smil
{
	/// <summary>
	/// 播送媒體結束後的行為。
	/// </summary>
	public enum FillType
	{
		/// <summary>
		/// 預設。
		/// </summary>
		Auto,

		/// <summary>
		/// 播送媒體結束後，恢復成與該媒體啟始前的狀態。
		/// </summary>
		Remove,

		/// <summary>
		/// 播送媒體結束後，仍停留於最後一影格。
		/// </summary>
		Freeze,

		/// <summary>
		/// 播送媒體結束後，仍停留於最後一影格；但時間延續。
		/// </summary>
		Hold,

		/// <summary>
		/// 播送媒體結束後，執行指定之轉換動作。
		/// </summary>
		Transition
	}

	/// <summary>
	/// Stored as short; Hidden is zero and so the default fit.
	/// </summary>
	public enum FitType : short
	{
		/// <summary>
		/// 依畫面大小顯示，不調整寬高比 (預設)。
		/// </summary>
		Hidden,

		/// <summary>
		/// 視訊寬高比可能會有調整。
		/// </summary>
		Fill,

		/// <summary>
		/// 維持原始寬高比。
		/// </summary>
		Meet,

		/// <summary>
		/// 顯示磁碟內之影片尺寸 (影片必須小於畫面尺寸)。
		/// </summary>
		MeetBest,

		/// <summary>
		/// 將視訊放大至可填滿視窗的大小，若寬高比不匹配會裁切視訊。
		/// </summary>
		Slice
	}

	public enum MediaAlignType : short
	{
		None,
		Center
	}

	public enum PositionType
	{
		None,
		Absolute,
		Relative
	}

	public enum PriorityClassHigherAction
	{
		Pause,
		Stop
	}

	public enum PriorityClassLowerAction
	{
		Defer,
		Never
	}

	/// <summary>
	/// Stop is zero here while Pause is zero in PriorityClassHigherAction, so values must not be
	/// cast between these enums.
	/// </summary>
	public enum PriorityClassPeersAction
	{
		Stop,
		Pause,
		Defer,
		Never
	}

	/// <summary>
	/// Default is zero, so an unset restart keeps the default behaviour.
	/// </summary>
	public enum RestartType
	{
		/// <summary>
		/// 預設。
		/// </summary>
		Default,

		/// <summary>
		/// 無論仍在播送與否，均重新啟始。
		/// </summary>
		Always,

		/// <summary>
		/// 僅在播送媒體結束後，才重新啟始。
		/// </summary>
		WhenNotActive,

		/// <summary>
		/// 絕對不重新啟始 (直到媒體結束後，為播送週期)。
		/// </summary>
		Never
	}

	public enum SmilTimingEventType
	{
		/// <summary>
		/// 媒體的啟始事件參考點。
		/// </summary>
		Begin,

		/// <summary>
		/// 媒體的結束事件參考點。
		/// </summary>
		End
	}

	/// <summary>
	/// The XmlEnum names are the SMIL attribute values written to XML; renaming a member leaves the
	/// output unchanged.
	/// </summary>
	public enum TransitionDirection
	{
		[System.Xml.Serialization.XmlEnum("forward")]
		Forward,

		[System.Xml.Serialization.XmlEnum("reverse")]
		Reverse
	}

	public enum TransitionSubType
	{
		[System.Xml.Serialization.XmlEnum("crossfade")]
		Crossfade,

		[System.Xml.Serialization.XmlEnum("leftToRight")]
		LeftToRight,

		[System.Xml.Serialization.XmlEnum("topToBottom")]
		TopToBottom
	}

	/// <summary>
	/// Fade and BarWipe are written as "fade" and "barWipe"; any new member needs an XmlEnum name
	/// to match the SMIL spelling.
	/// </summary>
	public enum TransitionType
	{
		[System.Xml.Serialization.XmlEnum("fade")]
		Fade,

		[System.Xml.Serialization.XmlEnum("barWipe")]
		BarWipe
	}
}
