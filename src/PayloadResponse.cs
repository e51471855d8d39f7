using Mineria.Network;

/// <summary>
/// Reply of request 706 (LoginRequest); its callers read only the error.
/// </summary>
public sealed class PayloadResponse : BaseResponse
{
}
