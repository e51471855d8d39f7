/*
 * Pairs ProfileUpdateRequest with PlayerSyncResponse, passing 936 and a string-table name.
 */
using SH;
using Mineria;
using Mineria.Data;

public sealed class ProductListHandler : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
	public ProductListHandler() : base (936, StringTable.Get(-474686475))
	{
	}
}
