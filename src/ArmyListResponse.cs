using Mineria.Network;

/// <summary>
/// Reply of requests 805 and 806; no caller in the sources reads a field of it.
/// </summary>
public sealed class ArmyListResponse : BaseResponse
{
}
