/// <summary>
/// Request carrying a single item record under key "A".
/// </summary>
public sealed class PlayerDataRequest : Mineria.Network.BaseRequest
{
  [StringKey("A")]
  public ItemRecord Data;
}
