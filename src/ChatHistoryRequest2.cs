using System;

/// <summary>
/// Chat history request, code 704. Error display is off.
/// </summary>
public sealed class ChatHistoryRequest2 : ServerRequest<SettingsRequest, ChatResponse>
{
  /// <summary>
  /// One static callback delegate is shared by all instances.
  /// </summary>
  static ServerRequest<SettingsRequest, ChatResponse>.ResponseCallback _responseCallback;

  public ChatHistoryRequest2()
  : base(704, StringTable.igx(-474692575))
  {
    SetShowErrors(false);
    if (_responseCallback == null)
    {
      _responseCallback = new ServerRequest<SettingsRequest, ChatResponse>.ResponseCallback(OnResponse);
    }
    SetDeferredHandler(_responseCallback);
  }

/// <summary>
/// Sorts history into world chat or guild chat by the channel field. Other channels are ignored.
/// </summary>
private static void OnResponse(ChatResponse response, ManagedSocket socket)
{
  if (response != null && response.Error == null && response.MemberList != null)
  {
    if (response.Message == Player.Current.FactionRecruitChannel)
    {
      System.Collections.Generic.Dictionary<string, ChatMessage> messageInfos = new System.Collections.Generic.Dictionary<string, ChatMessage>();
      for(int i = 0; i < response.MemberList.Length; i++)
      {
        if(!Player.Current.IsUserIgnored(response.MemberList[i].Sender.UserID))
        {
          // Dictionary.Add throws on a repeated key, so keys must be unique within one reply.
          messageInfos.Add(response.MemberList[i].ID, response.MemberList[i]);
        }
      }

      ChatMessage.MergeIntoList(ChatMessage.WorldChat, messageInfos);
      // Only world chat is sorted after merging.
      ChatMessage.WorldChat.Sort();
    }
    else if (Player.Current.GuildInfo != null && Player.Current.GuildInfo.GuildID == response.Message)
    {
      System.Collections.Generic.Dictionary<string, ChatMessage> messageInfos = new System.Collections.Generic.Dictionary<string, ChatMessage>();
      for(int i = 0; i < response.MemberList.Length; i++)
      {
        if (!Player.Current.IsUserIgnored(response.MemberList[i].Sender.UserID))
        {
          messageInfos.Add(response.MemberList[i].ID, response.MemberList[i]);
        }
      }

      ChatMessage.MergeIntoList(ChatMessage.GuildChatOrigin, messageInfos);
    }
  }
}
}
