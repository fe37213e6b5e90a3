namespace ZennoLix.Panda
{
    /// <summary>
    /// 識別碼的來源。
    /// </summary>
    public enum MachineIdType
    {
		/// <summary>
		/// Unknown is last, so the zero default is Windows, not Unknown.
		/// </summary>
		Windows,
		CPU,
		MotherBoard,
		Unknown
	}
}
