using Mineria.Utils;
using Mineria.GUI;
using SH.Model;
using SH.GUI.Control;

//=======================================================================================
public sealed class TroopTable : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	//===================================================================================
	public TroopTable()
		: base(908, "PropertyTest")
	{

	}
	//===================================================================================
}
//=======================================================================================
