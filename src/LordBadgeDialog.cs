/*
 * Hosted dialog that lists one QueueTimerPanel badge per config entry in a vertical grid sorted by
 * category. Entries with a negative category appear only when flagged ShowIfEnabled and the player
 * has that buff active at the current server time. Clicking a badge opens the item list for its ID
 * and passes on the lord and source held in m_Args. The back action rebuilds this dialog from the
 * same args.
 */
using System;
using System.Collections.Generic;
using Mineria.GUI;
using SH.Model;

public sealed partial class LordBadgeDialog : ControlGridDialog
{
	private LordDialogArgs m_Args;
	/// <summary>
	/// Comparison delegate created on first use and shared by all instances.
	/// </summary>
	private static Comparison<ItemInfo> s_CategoryComparison;

	public LordBadgeDialog()
	{
	}

	public override IHostedDialogBackAction BackAction
	{
		get
		{
			// Each read builds a new action that recreates the dialog through _CreateHostedDialog
			// with the saved args.
			return new SimpleGoBackAction(this._CreateHostedDialog, this.GetType());
		}
	}

	protected override void _InitializeBadges(UnityEngine.GameObject dialogObject, object initData)
	{
		// A non-null initData of any other type throws at this cast.
		m_Args = (LordDialogArgs)initData;
		SetTitle(Localization.Get(StringTable.Get(-474656513)));
		layoutMode = ControlGridDialog.GridLayoutMode.Vertical;
		stretchCells = true;
		isLocked = true;
		hasResourceHeader = false;
		cellSize = new UnityEngine.Vector2(480f, 420f);

		// The entries are copied so sorting leaves the config table's order untouched.
		var items = new List<ItemInfo>(ConfigTable.Current.Entries);
		if ((object)s_CategoryComparison == null)
		{
			s_CategoryComparison = new Comparison<ItemInfo>(CompareByCategory);
		}
		// List.Sort is not stable, so entries with equal categories may appear in any order.
		items.Sort(s_CategoryComparison);
		foreach (var item in items)
		{
			if (item.Category >= 0)
			{
				controls.Add(this._CreateBadge(dialogObject, item));
			}
			else if (item.ShowIfEnabled && Player.Current.IsBuffActive(item.Id, ServerClock.GetServerNow()))
			{
				controls.Add(this._CreateBadge(dialogObject, item));
			}
		}
	}

	private QueueTimerPanel _CreateBadge(UnityEngine.GameObject dialogObject, ItemInfo item)
	{
		var context = new BadgeClickContext();
		context.Item = item;
		context.Owner = this;
		context.Panel = new QueueTimerPanel(dialogObject);
		context.Panel.SetCurrentItem(context.Item);
		// The context keeps the item and the owner reachable from the click handler.
		context.Panel.UIObject.GetEventListener().onClick = context.OnClick;
		return context.Panel;
	}

	public static LordBadgeDialog ShowLordDialog(IHostingDialog host, LordInfo lord, ItemActionDialog2.ItemSource source)
	{
		LordBadgeDialog dialog = UIDialog.CreateDialog<LordBadgeDialog>(
			host,
			StringTable.Get(-474656287),
			new LordDialogArgs
			{
				Lord = lord,
				Source = source
			});
		// Created for the host and then hosted in it, using the same name key as
		// _CreateHostedDialog.
		host.HostDialog(dialog);
		return dialog;
	}

	private IHostedDialog _CreateHostedDialog(IHostingDialog host, IHostedDialog previous)
	{
		return UIDialog.CreateDialog<LordBadgeDialog>(
			host,
			StringTable.Get(-474656287),
			m_Args);
	}

	private static Int32 CompareByCategory(ItemInfo a, ItemInfo b)
	{
		return a.Category.CompareTo(b.Category);
	}

	private sealed partial class BadgeClickContext
	{
		internal ItemInfo Item;
		internal QueueTimerPanel Panel;
		internal LordBadgeDialog Owner;

		public BadgeClickContext()
		{
		}

		/// <summary>
		/// A badge opens the items that give its buff.
		/// </summary>
		internal void OnClick(UnityEngine.GameObject sender)
		{
			ItemListDialog.ShowDialog(Owner.Host, Item.Id, Owner.m_Args.Lord, Owner.m_Args.Source);
		}
	}

	private sealed class LordDialogArgs
	{
		public LordInfo Lord;
		public ItemActionDialog2.ItemSource Source;

		public LordDialogArgs()
		{
		}
	}
}
