/// <summary>
/// Adds no members; it sends a PlayerActionRequest under its own type.
/// </summary>
public sealed class AccountRequestBody : PlayerActionRequest {
    public AccountRequestBody() {}

    /// <summary>
    /// Other names of the inherited fields: the id of the user, gift or target in Session, the
    /// continent in Region, the faction in Count and a lord's name in Name.
    /// </summary>
    [Singleton] public string UserId { get { return Session; } set { Session = value; } }
    [Singleton] public string TargetId { get { return Session; } set { Session = value; } }
    [Singleton] public int Faction { get { return Count; } set { Count = value; } }

    public void SetPageNumber(int value) { Page = value; }

    public void SetId(string value) { Session = value; }

    public void SetOfferId(string value) { Session = value; }

    public void SetContinentId(string value) { Region = value; }

    [Singleton] public System.DateTime LastBlogID { get { return Timestamp; } set { Timestamp = value; } }
    [Singleton] public string EnteredLoginID { get { return Session; } set { Session = value; } }

    public void SetPlayerName(string value) { Name = value; }

    public void SetNote(string value) { Title = value; }

    public void SetQuestIndex(int value) { Count = value; }

    public void SetGiftId(string value) { Session = value; }

    public void SetNotificationSetting(int value) { Count = value; }

    public void Init(int value) { Count = value; }
}
