/// <summary>
/// The city state in which a working barracks or hospital opens its training dialog.
/// </summary>
public static class aob
{
	public static CityBase.CityState enj
	{
		get { return CityBase.CityState.Normal; }
	}
}
