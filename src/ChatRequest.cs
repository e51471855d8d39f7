/// <summary>
/// Server call that sends a CodeRedeemRequest to the building level-up cost path and reads a
/// LoginResponse.
/// </summary>
public sealed class ChatRequest : ServerRequest<CodeRedeemRequest, LoginResponse>
{
	public ChatRequest()
		: base(306, "/Client/BuildingSystem/GetLevelUpConsume\u3000")
	{
	}
}
