namespace ZennoLix.Panda.Task
{
	/// <summary>
	/// 轉換類型。
	/// </summary>
	public enum TransitionType
	{
		/// <summary>
		/// 推左。
		/// </summary>
		PushLeft,

		/// <summary>
		/// 推右。
		/// </summary>
		PushRight,

		/// <summary>
		/// 推上。
		/// </summary>
		PushTop,

		/// <summary>
		/// 推下。
		/// </summary>
		PushBottom,

		/// <summary>
		/// 無。
		/// </summary>
        None,

        /// <summary>
        /// 淡入淡出。
        /// </summary>
        FadeIn,

        // 左到右擦去。
        BarWipeLeftToRight,

        // 上到下擦去。
        BarWipeTopToButtom,

        // 右到左擦去。
        BarWipeRightToLeft,

        // 下到上擦去。
        BarWipeBottomToTop
    }

	/// <summary>
	/// 動畫座標。
	/// </summary>
	public enum AnimationAttribute
	{
		/// <summary>
		/// None is zero and animates no coordinate; Top and Left name the coordinate that moves.
		/// </summary>
		None,
		Top,
		Left
	}

	/// <summary>
	/// 顯示方式。
	/// </summary>
	public enum DisplayMode
	{
		/// <summary>
		/// Meet is zero, so it is the default display mode.
		/// </summary>
		Meet,
		Slice,
		Fill
	}

	/// <summary>
	/// Lets internal types expose their animation through a single read-only property.
	/// </summary>
	internal interface IAnimation
	{
		Animation Animation
		{
			get;
		}
	}

	/// <summary>
	/// 內建類型。
	/// </summary>
	public enum InternalPlayitemType
	{
		/// <summary>
		/// 內建-影像輸入關閉。
		/// </summary>
		VideOff,

		/// <summary>
		/// 內建-小工具。
		/// </summary>
		Widget
	}

    /// 文字效果。
	public enum TextEffect
    {
        /// <summary>
        /// None is zero, so an unset text effect means the text does not move.
        /// </summary>
        None,
        Crawl,
        Scroll
    }

    /// <summary>
    /// 文字速度。
    /// </summary>
    public enum TextSpeed
    {
        /// <summary>
        /// 慢。
        /// </summary>
        Slow,

        /// <summary>
        /// 一般。
        /// </summary>
        Normal,

        /// <summary>
        /// 快。
        /// </summary>
        Fast
    }

	/// <summary>
	/// 播放模式。
	/// </summary>
	public enum TimeSlotMode
	{
		/// <summary>
		/// 循環。
		/// </summary>
		Loop,

		/// <summary>
		/// GPIO 觸發一次，不可中斷，不會反應 GPIO 和觀眾事件。
		/// </summary>
		GpioOnceNoneInterruptible,

		/// <summary>
		/// GPIO 觸發一次，可中斷，不會反應 GPIO 和觀眾事件。
		/// </summary>
		GpioOnceInterruptible,

		/// <summary>
		/// GPIO 觸發一次，不可中斷，一遇到觀眾時回到起點後待命。
		/// </summary>
		GpioOnceNoneInterruptibleTriggerWhenAudience,

		/// <summary>
		/// GPIO 觸發一次，不可中斷，一遇到觀眾時回到起點後關閉。
		/// </summary>
		GpioOnceInterruptibleTriggerWhenAudience,

		/// <summary>
		/// GPIO 觸發一次，不中斷。
		/// </summary>
		GpioLoop,

		/// <summary>
		/// GPIO 觸發一次，預設，保持目前曝光方式，不可中斷，一遇到觀眾時回到起點後關閉。
		/// </summary>
		GpioOnceUndefine,

		/// <summary>
		/// 人動啟動 / 人動關閉。
		/// </summary>
		AudienceLoop
	}
}
