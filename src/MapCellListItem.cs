/*
 * Row of a virtualized list that shows one map cell record: location name, icon, owning guild with
 * emblem, and, when a lord is present, a nameplate with how long ago the record was refreshed. The
 * constructor finds the children by name and sends clicks to the given handler through
 * GuildCapture, which passes this row. _UpdateItem fills the row from Data. Cells on another
 * continent get that continent's name added in front. When the cell's map grid is not loaded yet,
 * the guild is cleared and filled in later by MapCellCapture once that map loads. Any exception
 * while filling the name or guild replaces those labels with a localized fallback text and clears
 * the emblem.
 */
using System;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

//=======================================================================================
public sealed partial class MapCellListItem : VirtualizedListItemBase
{
	//===================================================================================
	private UIPrefabLoader mIconLoader;
	private UILabel mNameLabel;
	private LordNameplate mLordNameplate;
	private UILabel mGuildLabel;
	private EmblemView mEmblemView;
	private UILabel mTimeLabel;
	//===================================================================================
	// The prefab's name is not in the sources; it is named after the class.
	public MapCellListItem(GameObject parent, ValueCallback<MapCellListItem> handler)
		: base("MapCellListItem", parent)
	{
		GuildCapture capture = new GuildCapture();
		capture.handler = handler;
		capture.item = this;
		mIconLoader = UIObject.GetChild<UIPrefabLoader>("Icon");
		mNameLabel = UIObject.GetChild<UILabel>("Name");
		mLordNameplate = new LordNameplate(UIObject.GetChild("Player Info"));
		mGuildLabel = UIObject.GetChild<UILabel>("Guild");
		mEmblemView = new EmblemView(UIObject.GetChild("Emblem"));
		mTimeLabel = UIObject.GetChild<UILabel>("Time");
		// The click handler receives this row, not the clicked GameObject.
		UIObject.GetEventListener().onClick = capture.OnClick;
	}
	//===================================================================================
	protected override void _UpdateButton()
	{
	}
	//===================================================================================
	protected override void _UpdateItem()
	{
		// Data that is not a MapCellRecord leaves every widget as it was.
		MapCellRecord record = Data as MapCellRecord;
		if (record != null)
		{
			if (record.lordInfo != null)
			{
				mLordNameplate.GetRootObject().SetActive(true);
				// Shows the elapsed time only once server time has passed refreshTime; a refresh
				// time at or after now leaves the label empty.
				if (ServerClock.GetServerNow() > record.refreshTime)
				{
					mTimeLabel.text = Localization.Format(StringTable.Get(-474642783), new object[] { TextHelper.FormatDuration(ServerClock.GetServerNow() - record.refreshTime) });
				}
				else
				{
					mTimeLabel.text = string.Empty;
				}
				mLordNameplate.SetLordInfo(record.lordInfo);
			}
			else
			{
				mLordNameplate.GetRootObject().SetActive(false);
			}

			// The catch below covers everything from reading the record's point, info and cell to
			// the guild lookup.
			try
			{
				MapCellCapture capture = new MapCellCapture();
				capture.item = this;
				MapPoint point = record.MapPoint;
				MapObject info = record.Info;
				capture.cell = record.MapCellPlaceHolder;
				// A reference comparison: only the current player's own continent object counts as
				// local and gets the plain name.
				if (object.ReferenceEquals(point.mapService, Player.Current.Continent))
				{
					mNameLabel.text = capture.cell.NameWithRegion;
				}
				else
				{
					mNameLabel.text = string.Format(StringTable.Get(-474643350), point.mapService.Name, capture.cell.NameWithRegion);
				}
				mIconLoader.Prefab = info.IconKey;
				if (point.mapService.MapGrid != null)
				{
					// The section is looked up by the cell's X and Y, and its owner guild may be
					// null, which _SetGuild shows as the fallback text.
					MapCellInfo cellInfo = point.mapService.MapGrid.GetSectionAt(capture.cell.X, capture.cell.Y);
					_SetGuild(cellInfo.ownerGuild);
				}
				else
				{
					_SetGuild(null);
					// Clears the guild now; the capture keeps this cell and fills the guild in
					// once the map has loaded.
					point.mapService.RunWhenLoaded(new Action(capture.OnMapLoaded));
				}
			}
			catch
			{
				mNameLabel.text = Localization.Get(StringTable.Get(-474629967));
				mGuildLabel.text = Localization.Get(StringTable.Get(-474629967));
				mEmblemView.SetEmblem(null);
			}
		}
	}
	//===================================================================================
	private void _SetGuild(GuildInfo aGuild)
	{
		if (aGuild != null)
		{
			// Same continent test as the name: a guild from another continent gets that
			// continent's name added in front.
			if (object.ReferenceEquals(aGuild.Continent, Player.Current.Continent))
			{
				mGuildLabel.text = aGuild.NameWithShortCode;
			}
			else
			{
				mGuildLabel.text = string.Format(StringTable.Get(-474643350), aGuild.Continent.Name, aGuild.NameWithShortCode);
			}
			// The emblem is unpacked from the guild's packed CoA value.
			mEmblemView.SetEmblem(Emblem.FromPacked(aGuild.CoA));
		}
		else
		{
			// No guild shows the same localized fallback text as the error path and no emblem.
			mGuildLabel.text = Localization.Get(StringTable.Get(-474629967));
			mEmblemView.SetEmblem(null);
		}
	}
	//===================================================================================
	private sealed class GuildCapture
	{
		internal ValueCallback<MapCellListItem> handler;
		internal MapCellListItem item;

		internal void OnClick(GameObject go)
		{
			handler(item);
		}
	}
	//===================================================================================
	private sealed partial class MapCellCapture
	{
		internal MapCell cell;
		internal MapCellListItem item;

		/// <summary>
		/// Fills in the guild once the cell's continent map has loaded.
		/// </summary>
		internal void OnMapLoaded()
		{
			// Reads the grid from the cell's own continent, which has loaded by the time this
			// callback runs.
			item._SetGuild(cell.Continent.MapGrid.GetSectionAt(cell.X, cell.Y).ownerGuild);
		}
	}
	//===================================================================================
}
//=======================================================================================
