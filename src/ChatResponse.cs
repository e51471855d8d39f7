using Mineria.Network;

/// <summary>
/// Message and MemberList are read from the keys A and B.
/// </summary>
public sealed class ChatResponse : BaseResponse {
    #region Not Documented
	[StringKey("A")] public string Message;
	[StringKey("B")] public ChatMessage[] MemberList;
	
    #endregion

    /// <summary>
    /// Other names of MemberList (the messages) and Message (their channel).
    /// </summary>
    [Singleton] public ChatMessage[] cvq { get { return MemberList; } }
    [Singleton] public string cvp { get { return Message; } }

    public ChatResponse() {}
}
