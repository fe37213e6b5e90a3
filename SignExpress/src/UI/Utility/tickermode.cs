namespace SignExpress.UI.Utility
{
    /// <summary>
	/// Ticker mode
	/// </summary>
	public enum TickerMode
    {
        /// <summary>
        /// Text is 0, so it is the value of an unset TickerMode.
        /// </summary>
        Text	= 0,	// Ticker之Text
        Widget	= 1		// Ticker之Widget
    }
}
