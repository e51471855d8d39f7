namespace Mineria.Kt3
{
	/// <summary>
	/// A mail's read state, as stored in its Flags: any nonzero value is read, 8 is starred.
	/// </summary>
	public static class MailReadStatus
	{
		public const byte Read = 1;
		public const byte ReadThenStarred = 8;
	}
}
