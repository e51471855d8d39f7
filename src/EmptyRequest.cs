/*
 * Defines a request type that adds no members to BaseRequest.
 */
using Mineria.Network;

public sealed class EmptyRequest : BaseRequest
{
    public EmptyRequest()
    {
    }
}
