using Mineria.Network;
using SH.Model;

/// <summary>
/// Request that moves troops from one city to another.
/// </summary>
public sealed class TroopTransferRequest : BaseRequest
{
    /// <summary>
    /// The StringKey letters name the fields on the wire; F is not used by this request.
    /// </summary>
    [StringKey("C")]
    public int SourceCityId;
    [StringKey("D")]
    public int TargetCityId;
    [StringKey("E")]
    public Troop[] Troops;
    [StringKey("G")]
    public string SourceName;
    [StringKey("H")]
    public string TargetName;
    [StringKey("I")]
    public string Message;
    [StringKey("J")]
    public int X;
    [StringKey("K")]
    public int Y;
    [StringKey("L")]
    public Troop LeadTroop;
}
