/// <summary>
/// Holds several small, unrelated types. CatalogQuery and InventoryQuery each bind a request type
/// and a response type to a numeric code and a table string through their base constructor.
/// ClientInfoRequest and PurchaseData are field bags whose StringKey attributes set the serialized
/// key names. ByteGrid stores a width-by-height byte array in row-major order. Out-of-range reads
/// give 0, out-of-range writes are dropped, and 255 marks a cell with no owner. GuildHelpPanel is a
/// control that, once its checks pass, asks for guild help at the current server time and then
/// resets its controller.
/// </summary>
public sealed class CatalogQuery : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
   public CatalogQuery() : base(912, StringTable.Get(-474686799))
    {
        
    }
}
public sealed class InventoryQuery : ServerRequest<LordInfoRequest, MapCellResponse2>
{
   public InventoryQuery() : base(411, StringTable.Get(-474693045))
    {
        
    }
}
public sealed class ClientInfoRequest : Mineria.Network.BaseRequest
{
    [StringKey("A")]
    public string Code;
    [StringKey("B")]
    public bool IsActive;
    [StringKey("C")]
    public int Level;
    [StringKey("D")]
    public int Rank;
    [StringKey("E")]
    public byte Kind;
    public ClientInfoRequest()
    {
        
    }
}
public sealed class ByteGrid : Mineria.Data.DisposableObject, IPathRoute
{
    private byte[] cells;
    private int width;
    private int height;
    public ByteGrid(int gridWidth, int gridHeight)
    {
        width = gridWidth;
        height = gridHeight;
        cells = new byte[width * height];
    }
    /// <summary>
    /// Copies the other grid's cells into a new array, so later writes to either grid leave the
    /// other unchanged.
    /// </summary>
    public ByteGrid(ByteGrid other)
    {
        width = other.width;
        height = other.height;
        cells = new byte[other.cells.Length];
        System.Array.Copy(other.cells, cells, other.cells.Length);
    }
    public byte this[int x, int y]
    {
        get
        {
            byte result = 0;
            if(GeometryUtil.IsInBounds(x, y, width, height))
            {
                // Row-major index: with width 4, cell (1, 2) sits at 2 * 4 + 1 = 9.
                result = cells[y * width + x];
            }
            return result;
        }
        set
        {
            if(GeometryUtil.IsInBounds(x, y, width, height))
            {
                cells[y * width + x] = value;
            }
        }
    }
    public void ClearCells()
    {
        System.Array.Clear(cells, 0, cells.Length);
    }
    public bool HasCellOwner(int x, int y)
    {
        bool result = false;
        if(GeometryUtil.IsInBounds(x, y, width, height))
        {
            // A stored 255 means no owner, so this is false for that value and for any
            // out-of-bounds cell.
            result = !(cells[y * width + x] == 255);
        }
        return result;
    }
    public int CellOwner(int x, int y)
    {
        int result;
        if(HasCellOwner(x, y))
        {
            result = cells[y * width + x];
        }
        else
        {
            // Out-of-bounds cells and cells with no owner both come back as 255, so a caller
            // cannot tell the two apart by this value.
            result = 255;
        }
        return result;
    }
    public IRankedItem GetCellItem(int x, int y)
    {
        // Always returns null; the grid holds bytes only, not item objects.
        return null;
    }
    /// <summary>
    /// Gives the grid width here and the height from GetEndIndex as the two IPathRoute index
    /// values.
    /// </summary>
    public int GetStartIndex()
    {
        return width;
    }
    public int GetEndIndex()
    {
        return height;
    }
    protected override void _DisposeInternal()
    {
        cells = null;
    }
}
public sealed partial class PurchaseData
{
    /// <summary>
    /// The store's state of a purchase.
    /// </summary>
    public enum PurchaseState2
    {
        Purchased,
        Canceled,
        Refunded
    }

    [StringKey("packageName")]
    public string PackageName;
    [StringKey("orderId")]
    public string OrderId;
    [StringKey("productId")]
    public string ProductId;
    [StringKey("developerPayload")]
    public string DeveloperPayload;
    [StringKey("type")]
    public string ProductType;
    [StringKey("purchaseTime")]
    public long PurchaseTime;
    [StringKey("purchaseState")]
    public PurchaseData.PurchaseState2 PurchaseState;
    [StringKey("purchaseToken")]
    public string PurchaseToken;
    [StringKey("signature")]
    public string Signature;
    [StringKey("originalJson")]
    public string OriginalJson;
    public PurchaseData()
    {
        
    }
}
public sealed class GuildHelpPanel : ClickableControl
{
    public GuildHelpPanel(UnityEngine.GameObject uiObject, BuildingDialog dialog) : base(StringTable.Get(-474629613), uiObject, dialog)
    {
        
    }
    protected override bool CanActivate()
    {
        // Activates only when source data exists, no free upgrade is available, guild help is
        // available, State is 0 and the target city is in Normal state. GetSourceData is called
        // again for each check.
        return GetSourceData() != null && !GetSourceData().IsFreeUpgradeAvailable && GetSourceData().IsGuildHelpAvailable && GetSourceData().State == 0L && ResolveTarget().state == CityBase.CityState.Normal;
    }
    protected override void OnActivated()
    {
        GetSourceData().RequestGuildHelp(ServerClock.GetServerNow());
        controller.Reset();
    }
}
