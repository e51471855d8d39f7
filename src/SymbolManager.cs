using Mineria.GUI;
using SH.Model;

/// <summary>
/// Opens the lord's shop from the lord's action grid.
/// </summary>
public static class SymbolManager
{
	public static LordShopDialog GotoTarget(IHostingDialog host, LordInfo lord)
	{
		return LordShopDialog.OpenDialog(host, lord);
	}
}
