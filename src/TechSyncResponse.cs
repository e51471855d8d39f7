/*
 * Response holding two Player arrays and two Guild arrays, serialized under the string keys A
 * through D.
 */
using Mineria.Network;
using Mineria.Data;



public sealed class TechSyncResponse : BaseResponse
{


	[StringKey ("A")]
	public Player[] PrimaryCities;
	[StringKey ("B")]
	public Player[] SecondaryCities;
	[StringKey ("C")]
	public Guild[] PrimaryTroops;
	[StringKey ("D")]
	public Guild[] SecondaryTroops;

}
