/// <summary>
/// Touch handler priorities; handlers with a higher priority see a gesture first.
/// </summary>
public static class TouchTargets
{
	/// <summary>
	/// Whatever no other handler took, such as the city camera.
	/// </summary>
	public const int Everything = 0;
}
