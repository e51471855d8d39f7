namespace Mineria.Kt3
{
	/// <summary>
	/// The box a mail belongs to, as stored in its Status.
	/// </summary>
	public static class CommunicationType
	{
		public const byte Main = 0;
		public const byte Sent = 1;
		public const byte Report = 2;
	}
}
