using System;
using Mineria.GUI;
using Mineria.Data;
using UnityEngine;

/// <summary>
/// A guild ranking dialog. It shows a loading indicator until the member list arrives, then lists
/// members sorted by stat.
/// </summary>
public sealed class RankingDialog2 : Mineria.GUI.UIDialog
{
  private VirtualizedListView _listView;
  private ObservableList<GuildMember> _dataList;

  public RankingDialog2()
    : base()
  {

  }

  /// <summary>
  /// The dialog creation machinery calls this with the extra arguments passed to Show, in the same
  /// order.
  /// </summary>
  protected void _InitializeDialog(string assaultID, string guildName, string leaderboardName, bool isWinner)
  {
    _backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
    _fullScreenEffect = FullScreenEffect.Disabled;

    var leaderboardLabel = DialogObject.GetChild<UILabel>("Leaderboard", "Title");
    leaderboardLabel.text = leaderboardName;

    _dataList = new ObservableList<GuildMember>();

    _listView = DialogObject.GetChild<VirtualizedListView>("Leaderboard", "List");
    _listView.Factory = new ListItemFactory3(isWinner);
    _listView.Data = _dataList;

    var listWidget = _listView.GetComponent<UIWidget>();
    // Places the list vertically from the manual screen height. A height of 1024 gives
    // (1024-208)/2-48 = 360.
    listWidget.transform.localPosition = new Vector3(4, (AppEnvironment.GetManualScreenSize().y - 208) / 2 - 48, 0);

    var assaultStatisticsRequest = new GuildSearchRequestHandler();
    var assaultStatisticsRequestParameters = new ProfileUpdateRequest();
    assaultStatisticsRequestParameters.Build = assaultID;
    assaultStatisticsRequestParameters.SetToken(guildName);
    // The result comes back through the handler given to SetDeferredHandler. That handler checks
    // for success itself.
    assaultStatisticsRequest.WithRequest(assaultStatisticsRequestParameters).SetDeferredHandler(GuildLeaderboard_RetrieveComplete);
  }

  protected override void _DestroyDialog()
  {
    ResourceHelper.DestroyAndClear(ref _listView);
    ResourceHelper.DestroyAndClear(ref _dataList);
    base._DestroyDialog();
  }

  public static RankingDialog2 Show(string assaultID, string guildName, string leaderboardName, bool isWinner)
  {
    return UIDialog.CreateDialog<RankingDialog2>(GameViewHelper.GetRootObject(), "Client/Dialog/GameMapLeaderboard", assaultID, guildName, leaderboardName, isWinner);
  }

  private void GuildLeaderboard_RetrieveComplete(PlayerSyncResponse response, ManagedSocket socket)
  {
    // A reply can arrive after the dialog has closed, so the IsDisposed check keeps it from
    // touching destroyed widgets.
    if (!IsDisposed && Mineria.Network.BaseResponse.SUCCESS(response) && response.Troops != null)
    {
      _listView.GetChild("Progress").SetActive(false);
      var guildMembers = response.Troops.MembersArray;
      // Sorts in descending order by swapping the compare arguments, so the highest StatsValue
      // comes first.
      Array.Sort(guildMembers, (x, y) => (y.StatsValue.CompareTo(x.StatsValue)));
      _dataList.AddRange(guildMembers);
    }
  }
}
