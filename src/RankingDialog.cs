/*
 * Ranking dialog, opened through Open with two strings. _InitializeDialog sets the background and
 * title, binds an empty ObservableList to a virtualized list view and positions that view. It then
 * sends a KeyValueRequest built from the two strings. OnRankingReceived sorts the returned members
 * by StatsValue in descending order, moves entries whose continentId equals the current player's
 * Id to the front, and appends them to the bound list so the view fills. _DestroyDialog releases
 * both the view and the list before the base teardown.
 */
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using SH.Model;
using System.Collections.Generic;
using UnityEngine;

public sealed class RankingDialog : UIDialog
{
	private VirtualizedListView _listView;
	private ObservableList<GuildMember> _members;
	
	public RankingDialog()
	{
	}
	
	protected void _InitializeDialog(string a, string b)
	{
		// The background blocks input behind the dialog, and a tap on it dismisses the dialog.
		_backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		DialogObject.GetChild<UILabel>(Local.TitleText, Local.Label).text = Localization.Get("ui_guild_text_top_rank");
		_members = new ObservableList<GuildMember>();
		_listView = DialogObject.GetChild<VirtualizedListView>(Local.Body, Local.ItemList);
		_listView.Factory = new ListItemFactory3(false);
		_listView.Data = _members;
		UIWidget c = _listView.GetComponent<UIWidget>();
		// For a manual screen height of 1280, y = (1280 − 208) / 2 − 48 = 488.
		c.transform.localPosition = new Vector3(4f, (AppEnvironment.GetManualScreenSize().y - 208f) / 2f - 48f, 0f);
		// The ranking callback is attached as the deferred handler, so the list fills only through
		// that path.
		new DialogLauncher().WithRequest(new KeyValueRequest
		{
			SecondValue = a,
			FirstValue = b
		}).SetDeferredHandler(new ServerRequest<KeyValueRequest, BatchResponse>.ResponseCallback(OnRankingReceived));
	}
	
	protected override void _DestroyDialog()
	{
		ResourceHelper.DestroyAndClear<VirtualizedListView>(ref _listView);
		ResourceHelper.DestroyAndClear<ObservableList<GuildMember>>(ref _members);
		base._DestroyDialog();
	}
	
	public static RankingDialog Open(string a, string b)
	{
		return CreateDialog<RankingDialog>(GameViewHelper.GetRootObject(), Local.GuildTopDialog, a, b);
	}
	
	private void OnRankingReceived(BatchResponse a, ManagedSocket b)
	{
		// The dialog may be gone by the time the response arrives, and failed responses are
		// ignored.
		if (!IsDisposed && BaseResponse.SUCCESS(a))
		{
			_listView.GetChild(Local.TwoRowItemList).SetActive(false);
			GuildMember[] members = a.Summaries;
			// Sorts the response array in place, highest stats first; for example 5, 9, 7 becomes
			// 9, 7, 5.
			System.Array.Sort<GuildMember>(members, new System.Comparison<GuildMember>(CompareByStats));
			List<GuildMember> list = new List<GuildMember>();
			for (int i = 0; i < members.Length; i++)
			{
				// Each match is inserted at index 0, so several matches end up in reverse order.
				// For sorted stats 9 (match), 7, 5 (match) the result is 5, 9, 7.
				if (members[i].continentId == Player.Current.Id)
				{
					list.Insert(0, members[i]);
				}
				else
				{
					list.Add(members[i]);
				}
			}
			// Appends rather than replaces, so a second response adds to the entries already in
			// the list.
			_members.AddRange(list);
		}
	}
	
	private static int CompareByStats(GuildMember a, GuildMember b)
	{
		// Comparing b to a reverses the natural order, which gives a descending sort.
		return b.StatsValue.CompareTo(a.StatsValue);
	}
}
