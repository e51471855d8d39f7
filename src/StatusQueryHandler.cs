/*
 * Server request 166 that uses the base request's default error handling.
 */
using Mineria;

public sealed class StatusQueryHandler : ServerRequest<PlayerActionRequest, CityOverviewResponse>
{
	public StatusQueryHandler()
		: base(166, StringTable.igx(-474693385))
	{
	}
}
