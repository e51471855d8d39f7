using System.Collections.Generic;
using Mineria.Data;

/// <summary>
/// Persisted mailbox whose counters save the whole box on every change.
/// </summary>
public sealed class MailBox : ObservableEntity {
  [Singleton]
  private int inboxUnreadCount;
  [Singleton]
  private int starredCount;
  [Singleton]
  public ObservableList<ArmyData> inbox;
  [Singleton]
  public ObservableList<ArmyData> reports;
  [Singleton]
  public ObservableList<ArmyData> trash;
  [Singleton]
  public ObservableList<ArmyData> starred;

  public MailBox() {
    inbox = new ObservableList<ArmyData>();
    reports = new ObservableList<ArmyData>();
    trash = new ObservableList<ArmyData>();
    starred = new ObservableList<ArmyData>();
  }

  [StringKey("A")]
  public int InboxUnreadCount {
    get {
      return inboxUnreadCount;
    }
    set {
      // Save runs after every assignment, even when the value is unchanged.
      _SetProperty("InboxUnreadCount", ref inboxUnreadCount, value);
      Save();
    }
  }

  [StringKey("B")]
  public int StarredCount {
    get {
      return starredCount;
    }
    set {
      _SetProperty("StarredCount", ref starredCount, value);
      Save();
    }
  }

  public static MailBox GetInstance() {
    var a = AppEnvironment.LoadPersistent<MailBox>("Communication");
    if (a == null) {
      a = new MailBox();
    }
    return a;
  }

  public void Save() {
    // Store to cache
    AppEnvironment.SavePersistent(this, "Communication");
  }

  public void MarkAsRead(ArmyData a) {
    if (!a.IsRead) {
      // The server call is fired before the local state changes, and its result is not waited for.
      new BattleReportDetailHandler().WithRequest(new MailActionRequest(){Target=new ArmyData(){Id=a.Id}});
      switch (a.Status) {
      // Only main inbox mail lowers the unread counter; reports and sent mail never touch it.
      case Mineria.Kt3.CommunicationType.Main:
        InboxUnreadCount--;
        break;
      }
      a.Flags = Mineria.Kt3.MailReadStatus.Read;
    }
  }

  public void DeleteMail(ArmyData a) {
    // Clearing the flags before removal; the starred list and StarredCount are not touched here.
    a.IsRead = false;
    a.IsStarred = false;
    new UnitRequest().WithRequest(new MailActionRequest(){Target=new ArmyData(){Id=a.Id}});
    switch (a.Status) {
    case Mineria.Kt3.CommunicationType.Main:
      inbox.Remove(a);
      break;
    case Mineria.Kt3.CommunicationType.Report:
      reports.Remove(a);
      break;
    case Mineria.Kt3.CommunicationType.Sent:
      trash.Remove(a);
      break;
    }
  }

  /// <summary>
  /// Only updates an item already present in the list; missing mail is ignored.
  /// </summary>
  private void UpdateStarState(ObservableList<ArmyData> a, ArmyData b, bool c) {
    var d = a.IndexOf(b);
    if (d >= 0) {
      a[d].Flags = c ? Mineria.Kt3.MailReadStatus.ReadThenStarred : Mineria.Kt3.MailReadStatus.Read;
    }
  }

  private void SetStarred(ArmyData a, bool b) {
    a.IsRead = true;
    a.Flags = b ? Mineria.Kt3.MailReadStatus.ReadThenStarred : Mineria.Kt3.MailReadStatus.Read;
    new SetMailStateRequest().WithRequest(new MailActionRequest(){Confirmed=b,Target=new ArmyData(){Id=a.Id}});
    // Update lists
    switch (a.Status) {
    case Mineria.Kt3.CommunicationType.Main:
      UpdateStarState(inbox, a, b);
      break;
    case Mineria.Kt3.CommunicationType.Sent:
      UpdateStarState(trash, a, b);
      break;
    case Mineria.Kt3.CommunicationType.Report:
      UpdateStarState(reports, a, b);
      break;
    }
    // Star list
    if (b) {
      starred.Add(a);
      starred.Sort();
      StarredCount++;
    } else {
      starred.Remove(a);
      StarredCount--;
    }
  }

  public bool TrySetStarred(ArmyData a, bool b) {
    bool c = false;
    // Returns false when the state is already as requested, so the counter never drifts from
    // repeated calls.
    if (a.IsStarred != b) {
      if (b) {
        // Starring is capped at the player's MaxStarredMails; unstarring is always allowed.
        if (StarredCount < Player.Current.MaxStarredMails) {
          SetStarred(a, b);
          MessageDialog2.ShowMessage(Localization.Get("STARRED_RECEIVED_SET_STARRED"));
          c = true;
        } else {
          MessageDialog2.ShowErrorCode(ServerError.ERROR_MAIL_OUT_OF_STARS);
        }
      } else {
        SetStarred(a, b);
        MessageDialog2.ShowMessage(Localization.Get("STARRED_RECEIVED_CLEAR_STARRED"));
        c = true;
      }
    }
    return c;
  }

  public void AddMail(ArmyData a) {
    switch (a.Status) {
    case Mineria.Kt3.CommunicationType.Main:
      // The unread count rises even for mail already in the inbox, so adding the same unread mail
      // twice counts it twice.
      if (!a.IsRead) {
        if (a.Sender != null) {
          MessageDialog2.ShowMessage(string.Format(Localization.Get("NEW_MAIL_ATTACK_LANDED"), a.Sender.NameWithShortCode));
        }
        InboxUnreadCount++;
      }
      // Duplicate mail is not inserted again, and each list is re-sorted after an insert.
      if (inbox.IndexOf(a) < 0) {
        inbox.Add(a);
        inbox.Sort();
      }
      break;
    case Mineria.Kt3.CommunicationType.Report:
      if (reports.IndexOf(a) < 0) {
        reports.Add(a);
        reports.Sort();
      }
      break;
    case Mineria.Kt3.CommunicationType.Sent:
      if (trash.IndexOf(a) < 0) {
        trash.Add(a);
        trash.Sort();
      }
      break;
    }
    Save();
  }

  protected override void _DisposeInternal() {
    ResourceHelper.DestroyAndClear(ref inbox);
    ResourceHelper.DestroyAndClear(ref reports);
    ResourceHelper.DestroyAndClear(ref trash);
    ResourceHelper.DestroyAndClear(ref starred);
    base._DisposeInternal();
  }
  /// <summary>
  /// Overwrites the stored mailbox with an empty one, then disposes that temporary instance.
  /// </summary>
  public static void ClearSavedState() {
    var a = new MailBox();
    a.Save();
    ResourceHelper.DestroyAndClear(ref a);
  }
}
