using System;
using Mineria.Network;

/// <summary>
/// Body of the city command batch (request 100): the queued commands in the order they ran.
/// </summary>
public sealed class CommandBatchRequest : BaseRequest
{
	[StringKey("A")]
	public Command[] Commands;

	/// <summary>
	/// One city command: its code, its payload and the time the client applied it.
	/// </summary>
	public sealed class Command
	{
		[StringKey("A")]
		public int Type;
		[StringKey("B")]
		public object Data;
		[StringKey("C")]
		public DateTime Time;
	}
}
