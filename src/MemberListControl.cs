/*
 * Lays out a defend event's group list and member list under one shared scroll view. When groups
 * are absent, the member list moves up into the group list's place. The caption is chosen by
 * whether the event is a guild event, or replaced by a formatted alias. Disposal destroys both
 * list views before the base class is disposed.
 */
using Mineria;
using Mineria.GUI;
using UnityEngine;

/// <summary>
/// Shows the groups (Thresholds) and members (Extras) of a defend event as two virtualized lists that share
/// one scroll view.
/// </summary>
public sealed class MemberListControl : UIControl
{
	TimedEvent m_DefendInfo;
	VirtualizedListView2	m_GuildListView;
	VirtualizedListView2	m_MemberListView;

	public MemberListControl(GameObject parent, UIScrollView scrollView, TimedEvent defend) : base(StringTable.igx(-474638903), parent)
	{
		m_DefendInfo = defend;
		m_GuildListView = UIObject.GetChild<VirtualizedListView2>(StringTable.igx(-474638889), StringTable.igx(-474639868));
		m_GuildListView.ScrollView = scrollView;
		m_GuildListView.Panel = scrollView.GetComponent<UIPanel>();
		// Both lists get the screen size minus a fixed margin, so a 1920x1080 screen gives a
		// 1340x952 view.
		m_GuildListView.ViewSize = AppEnvironment.GetManualScreenSize() - new Vector2(580f,  128f);
		m_GuildListView.Factory = new ListItemFactory14();
		m_GuildListView.Data = m_DefendInfo.TimeOffsets.Rules.Thresholds;

		m_MemberListView = UIObject.GetChild<VirtualizedListView2>(StringTable.igx(-474638937), StringTable.igx(-474639868));
		m_MemberListView.ScrollView = scrollView;
		m_MemberListView.Panel = scrollView.GetComponent<UIPanel>();
		m_MemberListView.ViewSize = AppEnvironment.GetManualScreenSize() - new Vector2(580f,  128f);
		m_MemberListView.Factory = new ListItemFactory14();
		m_MemberListView.Data = m_DefendInfo.TimeOffsets.Rules.Extras;

		if (m_DefendInfo.TimeOffsets.Rules.Thresholds != null && m_DefendInfo.TimeOffsets.Rules.Thresholds.Length > 0)
		{
			UIWidget widget = UIObject.GetChild<UIWidget>(StringTable.igx(-474638889), StringTable.igx(-474639868));
			GameObject gameObject = UIObject.GetChild(StringTable.igx(-474638937));
			// Puts the member list below the group list by the group widget's height plus 120:
			// with the group list at y 0 and height 300, the member list goes to y -420.
			gameObject.transform.localPosition = UIObject.GetChild(StringTable.igx(-474638889)).transform.localPosition - new Vector3(0f, widget.height + 120f, 0f);
		}
		else
		{
			GameObject gameObject = UIObject.GetChild(StringTable.igx(-474638889));
			GameObject gameObject2 = UIObject.GetChild(StringTable.igx(-474638937));
			gameObject2.transform.localPosition = gameObject.transform.localPosition;
			gameObject.SetActive(false);
		}
		// The member list is hidden when Extras is null or empty.
		UIObject.GetChild(StringTable.igx(-474638937)).SetActive(m_DefendInfo.TimeOffsets.Rules.Extras != null && m_DefendInfo.TimeOffsets.Rules.Extras.Length > 0);
		
		UILocalize memberText = UIObject.GetChild<UILocalize>(StringTable.igx(-474636089), StringTable.igx(-474624897), StringTable.igx(-474633469));
		string mkey;
		if (m_DefendInfo.TimeOffsets.IsGuild)
		{
			mkey = StringTable.igx(-474638923);
		}
		else
		{
			mkey = StringTable.igx(-474638954);
		}
		memberText.key = mkey;

		// A non-empty Alias replaces the localized caption with Alias formatted with the group count,
		// which is 0 when Thresholds is null.
		if (!string.IsNullOrEmpty(defend.TimeOffsets.Alias))
		{
			int glen;
			if (m_DefendInfo.TimeOffsets.Rules.Thresholds != null)
			{
				glen = m_DefendInfo.TimeOffsets.Rules.Thresholds.Length;
			}
			else
			{
				glen = 0;
			}
			int tcount = glen;
			// Disabling the UILocalize stops it from writing its localized text over the label
			// text set on the next line.
			UIObject.GetChild<UILocalize>(StringTable.igx(-474636089), StringTable.igx(-474624897), StringTable.igx(-474635409)).enabled = false;
			UIObject.GetChild<UILabel>(StringTable.igx(-474636089), StringTable.igx(-474624897), StringTable.igx(-474635409)).text = Localization.Format(defend.TimeOffsets.Alias, new object[]{
			tcount});
		}
	}

	protected override void _DisposeInternal()
	{
		// Destroys each list view and clears its field before the base disposal runs.
		ResourceHelper.DestroyAndClear(ref m_GuildListView);
		ResourceHelper.DestroyAndClear(ref m_MemberListView);
		base._DisposeInternal();
	}
}
