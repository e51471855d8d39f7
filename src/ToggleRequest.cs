/// <summary>
/// Fetches a stored report (spy report or battle replay) by its label.
/// </summary>
public sealed class ToggleRequest : ServerRequest<MarchRequest2, ResultResponse>
{
	// Code and name unknown: 501 is free in 500-519, whose MarchRequest2 requests are 502 and 510.
	public ToggleRequest() : base(501, null)
	{
	}
}
