namespace ZennoLix.Device
{
	/// <summary>
	/// Ok is zero, so a default ReturnCode reads as success.
	/// </summary>
	public enum ReturnCode
	{
		Ok,

		BadRequest,

		Unauthorized,

		Lockout
	}
}
