using Mineria.Utils;
using Mineria.GUI;
using SH.Model;
using SH.GUI.Control;

//=======================================================================================
public sealed class ItemTable : ServerRequest<ContinentRequest, GuildResponse>
{
	//===================================================================================
	public ItemTable()
		: base(1001, "RequestMarchingTime")
	{
	}
	//===================================================================================
}
//=======================================================================================
