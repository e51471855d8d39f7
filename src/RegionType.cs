/// <summary>
/// The region a continent's details name (ask.region); None for any other name.
/// </summary>
public enum RegionType
{
	None,
	Winterwood,
	Firestorm
}
