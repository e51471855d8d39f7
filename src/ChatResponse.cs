/*
 * Server reply carrying one message string and an array of chat message entries.
 */
using Mineria.Network;

public sealed class ChatResponse : BaseResponse {
    #region Not Documented
	[StringKey("A")] public string Message;
	[StringKey("B")] public ChatMessage[] MemberList;
	
    #endregion

    public ChatResponse() {}
}
