/// <summary>
/// The city state in which the barracks cancel button is offered.
/// </summary>
public static class acc
{
	public static CityBase.CityState asq
	{
		get { return CityBase.CityState.Normal; }
	}
}
