/// <summary>
/// The region a continent's details name (ContinentDetails.region); None for any other name.
/// </summary>
public enum RegionType
{
	None,
	Winterwood,
	Firestorm
}
