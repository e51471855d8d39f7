/*
 * Request body of five keyed fields: target, confirmation flag, quantity, limit and category.
 */
using Mineria.Network;

public sealed class MailActionRequest : BaseRequest
{
    [StringKey("A")]
    public ArmyData Target;

    [StringKey("B")]
    public bool Confirmed;

    [StringKey("C")]
    public int Quantity;

    [StringKey("D")]
    public int Limit;

    [StringKey("E")]
    public byte Category;
}
