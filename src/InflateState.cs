/// <summary>
/// Where Inflater stands inside the block sequence.
/// </summary>
internal enum InflateState
{
	Type,
	Lens,
	Stored,
	Table,
	BitTree,
	DistTree,
	Codes,
	Dry,
	Done,
	Bad
}
