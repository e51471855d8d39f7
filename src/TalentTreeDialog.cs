/*
 * Builds a map of UnitCard nodes from an int[][] layout and arena CityData and shows it inside a
 * hosting dialog. _InitializeDialog creates a card for each cell, sizes rows and columns by
 * whether they hold stations, places the cards, selects a first node and listens for point
 * changes. UpdatePoints writes the points label for the gate type and refreshes every unlocked
 * card. For each one, UpdateAreasBoost copies its grayed state to adjoining lock cells. Node
 * clicks move the selection cursor and open an upgrade popup, and _DestroyDialog unhooks the
 * listener and destroys the cards.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using Mineria.GUI;
using Mineria.Data;
using SH.Model;
using SH.GUI.Dialog;

public sealed partial class TalentTreeDialog : UIDialog, IHostedDialog, IHostedDialogBackAction
{
	private CityData _arenaInfo;
	/// <summary>
	/// One inner array per row. A value of 0 or more indexes arenaInfo.Stations, -5 leaves the slot
	/// empty, and any other negative value becomes a card built with that value.
	/// </summary>
	private int[][] _groups;
	/// <summary>
	/// Same shape as _groups; slots stay null for -5 cells and for null rows.
	/// </summary>
	private UnitCard[][] _gatesBadges;
	/// <summary>
	/// 1 or 2 selects which points UpdatePoints shows; any other value leaves the label untouched.
	/// </summary>
	private int _gateType;
	private UISprite _dragNdrop;
	private GameObject _myPointsWidget;
	private GameObject _myPointsIconWidget;
	private UnitCard _selectedBadge;

	public bool OnBack(IHostingDialog dialog)
	{
		//It's always ok to go back.
		return true;
	}

	/// <summary>
	/// A null hosted dialog disposes this one; otherwise it is only hidden, so GoBack can show it
	/// again.
	/// </summary>
	public void OnRemoved(IHostingDialog dialog, IHostedDialog hosted)
	{
		if (hosted == null)
		{
			this.Dispose();
		}
		else
		{
			DialogObject.SetActive(false);
		}
	}

	public UIDialog Dialog 
	{
		get {return this;}
	}

	public IHostedDialogBackAction BackAction { get { return this; } }

	public IHostedDialog GoBack(IHostingDialog dialog, IHostedDialog hosted)
	{
		// Shows the dialog again and restores the host title that the hosted dialog may have
		// changed.
		DialogObject.SetActive(true);
		_host.Title = Localization.Get("$GUI_Plunder_Worldcup_Title");
		return this;
	}

	public Type DialogType 
	{
		get {return this.GetType ();}
	}

	public UnitCard GetSelectedNode()
	{
		return _selectedBadge;
	}

	public void SetSelectedNode(UnitCard node)
	{
		if ((object)_selectedBadge != (object)node)
		{
			// The first selection jumps the cursor straight to the node; later ones tween it there
			// over 0.15 s. Selecting null leaves the cursor where it was.
			bool needAnimation = (_selectedBadge!=null);

			_selectedBadge = node;

			if (_selectedBadge != null)
			{
				if (needAnimation)
				{
					TweenPosition.Begin(_dragNdrop.gameObject, 0.15f, _selectedBadge.UIObject.transform.localPosition);
				}
				else
				{
					_dragNdrop.gameObject.transform.localPosition = _selectedBadge.UIObject.transform.localPosition;
				}
			}
		}
	}

	protected void _InitializeDialog(int[][] groups, CityData arenaInfo, int type)
	{
		_host.Title = Localization.Get("$GUI_Plunder_Worldcup_Title");
		_arenaInfo = arenaInfo;
		_gateType = type;
		_groups = groups;
		_gatesBadges = new UnitCard[_groups.Length][];

		UIWidget mapWidget = DialogObject.GetChild<UIWidget>(StringTable.igx(-474633031), StringTable.igx(-474624463), StringTable.igx(-474648953));
		_dragNdrop = mapWidget.GetChild<UISprite>("DragnDropCursor");
		_myPointsWidget = mapWidget.GetChild("MyPoints");
		_myPointsIconWidget = mapWidget.GetChild("MyPointsIcon");

		int i, j, k, h, m;
		int maxgatesPerGroup = 0;
		int ypos = 0;
		int[] groupPos = new int[_groups.Length];
		for (i=0; i < _groups.Length; i++)
		{
			if (_groups[i]!=null)
			{
				// A row is 80 high unless it holds at least one station, which makes it 260.
				int lineHeight=80;
				_gatesBadges[i] = new UnitCard[_groups[i].Length];
				for (j=0; j < _groups[i].Length; j++)
				{
					if (_groups[i][j] >=0)
					{
						NodeClickContext context = new NodeClickContext();
						context.Owner = this;
						context.Node = new UnitCard(mapWidget.gameObject, 0);
						context.Node.SetUnit(_arenaInfo.Stations[_groups[i][j]]);
						context.Node.UIObject.GetEventListener().onClick = context.OnNodeClick;
						_gatesBadges[i][j] = context.Node;
						lineHeight=260;
					}
					else if(_groups[i][j]!=-5)
					{
						_gatesBadges[i][j] = new UnitCard(mapWidget.gameObject, _groups[i][j]);
					}
				}
				maxgatesPerGroup = System.Math.Max(maxgatesPerGroup, _groups[i].Length);
				// Stores each row's centre, e.g. rows of 260 then 80 give centres -130 and -300
				// and end at -340; null rows take no space.
				groupPos[i] = ypos - lineHeight/2;
				ypos -= lineHeight;
			}
		}
		int xend = 0;
		int[] xpos = new int[maxgatesPerGroup];
		// A column is 260 wide if any row has a station in it, else 80; e.g. station, lock,
		// station columns give x 130, 300, 470 and a width of 600.
		for (j=0; j < xpos.Length; j++)
		{
			int rowHeight = 80;
			for (i=0; i < _groups.Length; i++)
			{
				if (_groups[i]!= null && j < _groups[i].Length && _groups[i][j] >=0)
				{
					rowHeight = 260;
				}
			}
			xpos[j] = xend + rowHeight/2;
			xend += rowHeight;
		}
		for (i=0; i < _gatesBadges.Length; i++)
		{
			if (_gatesBadges[i]!= null)
			{
				for (k=0; k < _gatesBadges[i].Length; k++)
				{
					if (_gatesBadges[i][k]!=null)
					{
						_gatesBadges[i][k].UIObject.transform.localPosition = new Vector3(xpos[k], groupPos[i], 0);
						// Lock states -1 and -2 are drawn 24 units lower than their row centre.
						switch (_gatesBadges[i][k].GetLockState())
						{
							case -2:
							case -1:
							{
								_gatesBadges[i][k].UIObject.transform.localPosition+= Vector3.up*-24;
								break;
							}
						}
					}
				}
			}
		}
		UnitCard firsterBadge=null;
		// Walks rows from last to first and columns left to right, keeping the first card whose
		// unit is not IsNextLevelLocked; if none qualifies, the cursor is not moved.
		for (h=_gatesBadges.Length-1; h>=0 ; h--)
		{
			if (_gatesBadges[h] != null)
			{
				for (m=0; m < _gatesBadges[h].Length; m++)
				{
					if (_gatesBadges[h][m] != null && _gatesBadges[h][m].GetUnit() !=null && !_gatesBadges[h][m].GetUnit().IsNextLevelLocked && firsterBadge ==null)
					{
						firsterBadge = _gatesBadges[h][m];
					}
				}
			}
		}
		SetSelectedNode(firsterBadge);

		// From the example above the map is 600 wide and 340+40 = 380 high.
		mapWidget.width = System.Math.Abs(xend);
		mapWidget.height = System.Math.Abs(ypos) + 40;
		// Centres the map horizontally and puts its top at half the host view height.
		mapWidget.transform.localPosition = new Vector3(mapWidget.width/-2, _host.ViewRect.height/2, 0);

		Vector2 windowSize = AppEnvironment.GetManualScreenSize();
		// With a 1920 screen and a 600 map, the points widget sits at x -360 and the icon at x
		// 960.
		_myPointsWidget.transform.localPosition = new Vector3((mapWidget.width - windowSize.x) / 2 + 300, -40, 0);
		_myPointsIconWidget.transform.localPosition = new Vector3((windowSize.x + mapWidget.width) / 2 - 300, -40, 0); 
		_myPointsIconWidget.GetChild("InfoButton").GetEventListener().onClick = OnInfoButtonClick;
		UpdatePoints();

		// Subscribed last, once the widgets UpdatePoints uses exist; _DestroyDialog removes it.
		_arenaInfo.PropertyChanged += OnInfoPropertyChanged;
	}

	private void OnInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		PropertyNameCollection p = new PropertyNameCollection(e);
		// Only a change that names "MyPoints" refreshes the display.
		if (p.Contains("MyPoints"))
		{
			UpdatePoints();
		}
	}

	protected override void _DestroyDialog()
	{
		// Clears the selection before the cards it refers to are destroyed.
		SetSelectedNode(null);
		_arenaInfo.PropertyChanged -= OnInfoPropertyChanged;
		if (_gatesBadges != null)
		{
			for (int k=0; k< _gatesBadges.Length; k++)
			{
				if (_gatesBadges[k] !=null)
				{
					for (int m=0; m < _gatesBadges[k].Length; m++)
					{
						// Each slot is passed by reference, including empty ones.
						ResourceHelper.DestroyAndClear(ref _gatesBadges[k][m]);
					}
				}
			}
		}
		base._DestroyDialog();
	}

	private void UpdatePoints()
	{
		switch(_gateType)
		{
		case 1:
		{
			_myPointsWidget.GetChild<UILabel>("NameText").text = Localization.Get("$GUI_Plunder_Worldcup_WorldcupPoints_Label");
			_myPointsWidget.GetChild<UILabel>("ScoreLabel").text = _arenaInfo.PvPPoints.ToString("N0");
			break;
		}
		case 2:
		{	
			_myPointsWidget.GetChild<UILabel>("NameText").text = Localization.Get("$GUI_Plunder_Worldcup_InvasionPoints_Label");
			_myPointsWidget.GetChild<UILabel>("ScoreLabel").text = _arenaInfo.MonsterPoints.ToString("N0");
			break;	
		}
		}
		// Only cards with lock state 0 are refreshed, and each of them then spreads its grayed
		// state to neighbours.
		for (int i =0; i < _gatesBadges.Length; i++)
		{
			if (_gatesBadges[i] != null)
			{
				for (int j=0; j < _gatesBadges[i].Length; j++)
				{
					if (_gatesBadges[i][j] != null && _gatesBadges[i][j].GetLockState() == 0)
					{
						_gatesBadges[i][j].RefreshCard();
						UpdateAreasBoost(i,j);
					}
				}
			}
		}
	}

	private void UpdateAreasBoost(int groupOrigin,int gateOrigin)
	{
		// Spreads the grayed state along each direction only across a contiguous run of the
		// matching lock state: -1 upward, -2 downward, -3 left and -4 right. The first other cell
		// stops the run, as does a row that is null or too short to hold that column.
		int i = groupOrigin -1;
		// E.g. from row 2, column 1: if row 1 holds a -1 cell it copies the gray state, and a
		// station in row 0 then stops the run.
		for (; i >= 0; i--)
		{
			if (_gatesBadges[i] != null && gateOrigin < _gatesBadges[i].Length && _gatesBadges[i][gateOrigin] !=null && _gatesBadges[i][gateOrigin].GetLockState() == -1)
			{
				_gatesBadges[i][gateOrigin].SetGrayed(_gatesBadges[groupOrigin][gateOrigin].IsGrayed());
			}
			else
			{
				break;
			}
		}

		i= groupOrigin +1;
		for (; i < _gatesBadges.Length ;i++)
		{
			if (_gatesBadges[i] != null && gateOrigin < _gatesBadges[i].Length && _gatesBadges[i][gateOrigin] !=null && _gatesBadges[i][gateOrigin].GetLockState() == -2)
			{
				_gatesBadges[i][gateOrigin].SetGrayed(_gatesBadges[groupOrigin][gateOrigin].IsGrayed());
			}
			else
			{
				break;
			}
		}

		i = gateOrigin - 1;
		for (; i >= 0; i--)
		{
			// Left and right stay in the origin row, which is known to exist because it holds the
			// origin card.
			if (_gatesBadges[groupOrigin][i] !=null && _gatesBadges[groupOrigin][i].GetLockState() == -3)
			{
				_gatesBadges[groupOrigin][i].SetGrayed(_gatesBadges[groupOrigin][gateOrigin].IsGrayed());
			}
			else
			{
				break;
			}
		}

		i= gateOrigin + 1;
		for (; i < _gatesBadges[groupOrigin].Length; i++)
		{
			if (_gatesBadges[groupOrigin][i] !=null && _gatesBadges[groupOrigin][i].GetLockState() == -4)
			{
				_gatesBadges[groupOrigin][i].SetGrayed(_gatesBadges[groupOrigin][gateOrigin].IsGrayed());
			}
			else
			{break;}
		}
	}

	public static TalentTreeDialog ShowDialog(IHostingDialog host, int[][] components, CityData arenaInfo, int type)
	{
		if (host == null) //If no dialog to host in, find a FullScreenDialog, and host in that
		{
			host = UIDialog.GetFirstDialogOfType(typeof(FullScreenDialog)) as IHostingDialog;
			if (host == null)
			{
				// When no full screen dialog is open, a new red one is shown to host this dialog.
				host = FullScreenDialog.ShowRed();
			}
		}
		TalentTreeDialog newDialog = CreateDialog<TalentTreeDialog>(host, "ArenaWorldCupGroupsDialog", components, arenaInfo, type);

		host.HostDialog(newDialog);
		return newDialog;
	}

	private void OnInfoButtonClick(GameObject sender)
	{
		ItemPopupContext context = new ItemPopupContext();
		context.Owner = this;
		// Template points item of type 209; its amount stays at the default unless the player
		// holds an unexpired one.
		Item pointsItem = new Item(){ Type = 209};

		for(int i = 0; i < Player.Current.itemList.Count; i++)
		{
			// The first unexpired item of type 209 supplies the amount shown; any others are
			// ignored.
			if (Player.Current.itemList[i] != null && !Player.Current.itemList[i].IsExpired && Player.Current.itemList[i].Type == 209)
			{
				pointsItem.Amount = Player.Current.itemList[i].Amount;
				break;
			}
		}

		Vector3 worldCoords = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(sender.transform.position)/AppEnvironment.GetManualScale();
		// Places the popup 260 to the right of and 180 below the button's screen position.
		Rect rect = new Rect(worldCoords.x+260, worldCoords.y-180, 100,100);
		context.Popup = OptionsDialog.ShowDialog(OptionsDialog.DialogMode.PvPArena, new ItemReward[] { new ItemReward() { Item = pointsItem } }, 0, rect);
		context.Popup.AddItemListener(context.OnItemSelected);
	}

	private sealed partial class NodeClickContext
	{
		internal UnitCard Node;
		internal TalentTreeDialog Owner;

		internal void OnNodeClick(GameObject sender)
		{
			// Moves the cursor to this node, then opens the upgrade popup in a 120 by 120 rect
			// centred on it, passing the arena data, the node's unit and the gate type.
			Owner.SetSelectedNode(Node);
			Vector3 pos = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(sender.transform.position) / AppEnvironment.GetManualScale();
			HeroSkillUpgradeDialog.Show(new Rect(pos.x - 60, pos.y - 60, 120, 120), Owner._arenaInfo, Node.GetUnit(), Owner._gateType);
		}
	}

	private sealed partial class ItemPopupContext
	{
		internal OptionsDialog Popup;
		internal TalentTreeDialog Owner;

		/// <summary>
		/// The chosen points item is used, as on the hero screen.
		/// </summary>
		internal void OnItemSelected(Item item)
		{
			Item.UseItem(Player.Current, item.Type);
		}

		private sealed class PopupCallbackContext
		{
			internal BlockingDialog ItemSource;
			internal ItemPopupContext Context;
			internal ItemContext ItemContext;
		}

		private sealed class ItemContext
		{
			internal Item Item;
		}
	}
}
