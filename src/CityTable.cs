/*
 * Declares a server request that sends an empty request body and expects a shop update response,
 * built with code 110 and the name passed to the base, with error display turned off.
 */
using Mineria.Utils;
using SH.Model;
using SH.GUI.Control;

//=======================================================================================
public sealed class CityTable : ServerRequest<EmptyRequest, ShopUpdateResponse>
{
	//===================================================================================
	public CityTable()
	   : base(110, "VerifyProductResult")
	{
		SetShowErrors(false);
	}
	//===================================================================================
}
//=======================================================================================
