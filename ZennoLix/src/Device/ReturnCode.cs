namespace ZennoLix.Device
{
	/// <summary>
	/// Ok is zero, so a default ReturnCode reads as success. ConnectionFail is a request that got
	/// no answer.
	/// </summary>
	public enum ReturnCode
	{
		Ok,

		BadRequest,

		Unauthorized,

		Lockout,

		ConnectionFail
	}
}
