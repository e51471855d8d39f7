/// <summary>
/// Server request typed CodeRedeemRequest to LoginResponse; the base gets 304 and a StringTable
/// string.
/// </summary>
public sealed class ChatHistoryRequestHandler : ServerRequest<CodeRedeemRequest, LoginResponse>
{
	public ChatHistoryRequestHandler() : base(304, StringTable.Get(-474690584))
	{
	}
}
