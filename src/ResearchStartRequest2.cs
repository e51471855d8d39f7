/*
 * Server request with a fixed id and name, built with SetShowErrors(false).
 */
using Mineria.Network;


public sealed class ResearchStartRequest2 : ServerRequest<LordInfoRequest, MapCellResponse2>
{

	public ResearchStartRequest2 () : base (420, "UseTechCoolingStone")
	{
		SetShowErrors (false);
	}
	
}
