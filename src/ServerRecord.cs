/// <summary>
/// Plain holder of a server's name, address, two long time values and online flag.
/// </summary>
public sealed class ServerRecord
{
	public string Name;

	public string Address;

	public long CreatedAt;

	public long LastSeen;

	public bool IsOnline;
}
