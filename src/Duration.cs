/// <summary>
/// Where a path search node stands: not reached yet, waiting in the open list, or done.
/// </summary>
public enum Duration
{
	None,
	Open,
	Closed
}
