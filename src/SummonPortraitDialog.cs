/*
 * Portrait picker. It collects TextTable entries with a non-negative level whose Title resource
 * exists, sorts them by level and adds one clickable portrait per entry to a scroll grid. The
 * player's current portrait, matched by PortraitID code or by prefab title when the code is empty,
 * is remembered and selected, and each click moves the selection marker. Confirm sends a changed
 * selection to the server and closes the dialog. The player's PortraitID changes only on a
 * successful reply. The nested contexts carry the player, the dialog and each portrait's index
 * into the callbacks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mineria.GUI;

public sealed partial class SummonPortraitDialog : UIDialog
{
	private UISprite m_Portrait;
	private List<GameObject> m_HeroPrefabs;
	private List<ArmyTag> m_Lords;

	private static Comparison<ArmyTag> s_LevelComparison;

	/// <summary>
	/// Index of the player's portrait when the dialog opened, or -1 if none matched; confirm sends
	/// nothing while the selection still equals it.
	/// </summary>
	private int m_CurrentIndexHighlighted = -1;
	/// <summary>
	/// -1 until a portrait is selected.
	/// </summary>
	private int m_SelectedIndex = -1;

	public SummonPortraitDialog()
	{
	}

	public int GetSelectedIndex()
	{
		return m_SelectedIndex;
	}

	public void SelectPortrait(int index)
	{
		// Selecting the current index again, or an index outside the list, is ignored.
		if (m_SelectedIndex != index && 0 <= index && index < m_HeroPrefabs.Count)
		{
			m_SelectedIndex = index;
			// Moves the marker over 0.15 s to 205 units above the chosen portrait's local
			// position.
			TweenPosition.Begin(
				m_Portrait.gameObject,
				0.15f,
				m_HeroPrefabs[m_SelectedIndex].transform.localPosition + Vector3.up * 205.0f);
		}
	}

	protected void _InitializeDialog(Player player)
	{
		var context = new DialogInitContext();
		context.Portrait = player;
		context.Owner = this;

		_backgroundMode = UIDialog.BackgroundMode.LightDismiss;
		_fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
		_position = UIDialog.DefaultPosition.Upper;

		m_Lords = new List<ArmyTag>();
		for (Int32 i = 0; i < TextTable.Current.Entries.Length; ++i)
		{
			if (TextTable.Current.Entries[i].Level >= 0 && ResourceHelper.IsResourceAvailable(TextTable.Current.Entries[i].Title))
			{
				m_Lords.Add(TextTable.Current.Entries[i]);
			}
		}
		var lords = m_Lords;
		if ((object)s_LevelComparison == null)
		{
			s_LevelComparison = new Comparison<ArmyTag>(CompareByLevel);
		}
		// The sort is unstable, so entries of equal level may appear in any order; all indices
		// below refer to this sorted list.
		lords.Sort(s_LevelComparison);

		m_HeroPrefabs = new List<GameObject>();

		int prefabIndex;
		int codeIndex;
		int index;
		GameObject portraitObject;
		PortraitClickContext clickContext;

		var scrollView = DialogObject.GetChild<UIScrollView>(StringTable.Get(-474624463));
		var grid = DialogObject.GetChild<UIGrid>(StringTable.Get(-474624463), StringTable.Get(-474618076));
		for (index = 0; index < m_Lords.Count; ++index)
		{
			clickContext = new PortraitClickContext();
			clickContext.Context = context;
			clickContext.Index = index;
			portraitObject = ResourceHelper.AddResourceChild(StringTable.Get(-474668611), grid.gameObject);
			portraitObject.GetComponent<UIPrefabLoader>().Prefab = m_Lords[index].Title;
			portraitObject.GetEventListener().onClick = clickContext.OnPortraitClicked;

			// Lets a drag that starts on a portrait scroll the view.
			var dragScrollView = portraitObject.AddComponent<UIDragScrollView>();
			dragScrollView.scrollView = scrollView;

			// m_HeroPrefabs and m_Lords share indices, so entry i in one matches entry i in the
			// other.
			m_HeroPrefabs.Add(portraitObject);
		}
		// Lays out the grid before SelectPortrait reads the portraits' positions for the marker.
		grid.Reposition();

		m_Portrait = DialogObject.GetChild<UISprite>(StringTable.Get(-474633952));
		// An empty PortraitID falls back to matching the prefab title. With no match, nothing is
		// selected and confirm does nothing until a portrait is clicked.
		if (String.IsNullOrEmpty(context.Portrait.PortraitID))
		{
			var portraitPrefab = context.Portrait.PortraitPrefab;
			for (prefabIndex = 0; prefabIndex < m_Lords.Count; ++prefabIndex)
			{
				if (m_Lords[prefabIndex].Title == portraitPrefab)
				{
					m_CurrentIndexHighlighted = prefabIndex;
					SelectPortrait(prefabIndex);
					break;
				}
			}
		}
		else
		{
			for (codeIndex = 0; codeIndex < m_Lords.Count; ++codeIndex)
			{
				if (m_Lords[codeIndex].Code == context.Portrait.PortraitID)
				{
					m_CurrentIndexHighlighted = codeIndex;
					this.SelectPortrait(codeIndex);
					break;
				}
			}
		}

		DialogObject.GetEventListener(StringTable.Get(-474633755)).onClick = context.OnConfirmClicked;
	}

	public static SummonPortraitDialog ShowDialog(Player player)
	{
		return UIDialog.CreateDialog<SummonPortraitDialog>(
			GameViewHelper.GetRootObject(),
			StringTable.Get(-474668647),
			player);
	}

	private static Int32 CompareByLevel(ArmyTag a, ArmyTag b)
	{
		return a.Level.CompareTo(b.Level);
	}

	private sealed partial class PortraitClickContext
	{
		internal Int32 Index;
		internal DialogInitContext Context;

		public PortraitClickContext()
		{
		}

		internal void OnPortraitClicked(GameObject sender)
		{
			Context.Owner.SelectPortrait(Index);
		}
	}

	private sealed partial class DialogInitContext
	{
		internal Player Portrait;
		internal SummonPortraitDialog Owner;

		public DialogInitContext()
		{
		}

		/// <summary>
		/// A newly selected portrait is sent with request 162 behind a wait dialog; the reply sets it
		/// as the player's portrait.
		/// </summary>
		internal void OnConfirmClicked(GameObject sender)
		{
			int index = Owner.GetSelectedIndex();
			// Nothing is sent when no portrait is selected or the current one is chosen again; the
			// dialog closes in every case.
			if (index >= 0 && index != Owner.m_CurrentIndexHighlighted)
			{
				var portraitContext = new PortraitInitContext();
				portraitContext.Context = this;
				portraitContext.PortraitCode = Owner.m_Lords[index].Code;
				// The wait dialog opens before the request and is closed in OnPortraitChanged
				// whatever the outcome.
				portraitContext.WaitDialog = BlockingDialog.CreateBlockingDialog();
				var body = new AccountRequestBody();
				body.SetKey(portraitContext.PortraitCode);
				new FlagRequestHandler().WithRequest(body).SetDeferredHandler(new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(portraitContext.OnPortraitChanged));
			}
			Owner.CloseDialog();
		}

		private sealed class PortraitInitContext
		{
			internal BlockingDialog WaitDialog;
			internal String PortraitCode;
			internal DialogInitContext Context;

			public PortraitInitContext()
			{
			}

			internal void OnPortraitChanged(BuildingUpgradeCompletedTask response, ManagedSocket socket)
			{
				WaitDialog.CloseDialog();
				if (Mineria.Network.BaseResponse.SUCCESS(response))
				{
					// Only a successful response updates the player, so a failure keeps the old
					// portrait.
					Context.Portrait.PortraitID = PortraitCode;
				}
			}
		}
	}
}
