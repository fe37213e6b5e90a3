namespace ZennoLix.Device
{
	/// <summary>
	/// Ok is zero, so a default ReturnCode reads as success. Success, InvalidPassword and Fail
	/// are Ok, Unauthorized and BadRequest under the names the sign library uses; ConnectionFail
	/// is a request that got no answer.
	/// </summary>
	public enum ReturnCode
	{
		Ok,

		BadRequest,

		Unauthorized,

		Lockout,

		ConnectionFail,

		Success = Ok,

		InvalidPassword = Unauthorized,

		Fail = BadRequest
	}
}
