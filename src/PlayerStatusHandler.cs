/*
 * Pairs LordInfoRequest with MapCellResponse2, passing 412 and a string-table name.
 */
using SH;
using Mineria;
using Mineria.Data;

public sealed class PlayerStatusHandler : ServerRequest<LordInfoRequest, MapCellResponse2>
{
	public PlayerStatusHandler() : base (412, StringTable.Get(-474692980))
	{
	}
}
