/*
 * Fills the guild home info page from the GuildDialog's guild data and rebuilds all of it whenever
 * that data raises PropertyChanged. The constructor sizes the intro panel to the manual screen
 * size and then runs updateGuildInfo. updateGuildInfo ends by calling populateMedals, which lays
 * out the medal slots and pushes the Troop and Doc texts below them. For the player's own guild
 * the control also follows the player's gift count. _DisposeInternal destroys the medals and
 * removes both handlers.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Mineria;
using Mineria.Data;
using Mineria.GUI;
using SH.GUI.Dialog;

public sealed class GuildInfoControl : UIControl
{
	private GuildDialog dialog;
	private EmblemView avatar;
	private List<PrefabSlotControl> medals = new List<PrefabSlotControl>();
	
	public GuildInfoControl (GameObject parentObject, UIDialog dialog) : base ("UI_Guild_HomeInfo", parentObject)
	{
		// The dialog must be a GuildDialog: with any other type the cast gives null and the next
		// line throws.
		this.dialog = dialog as GuildDialog;
		this.dialog.Data.PropertyChanged += dialogDataPropertyChanged;
		
		// Membership is checked only once, here, so gift count tracking exists only for a control
		// built on the player's own guild.
		if (Player.Current.IsSameGuild(this.dialog.Data))
		{
			Player.Current.PropertyChanged += playerPropertyChanged;
		}
		
		Vector2 screenSize = AppEnvironment.GetManualScreenSize();
		
		// Resize
		UIWidget widget = UIObject.GetChild<UIWidget>("Intro");
		widget.width = (int)(screenSize.x - 580);
		// Sizes follow the screen. At 1920 by 1080 with a widget 400 high, the intro is 1340 wide
		// and sits at y = (1080 - 400 - 128) / 2 - 158 = 118.
		widget.transform.localPosition = new Vector3(0, (screenSize.y - widget.height - 128) / 2f - 158, 0);
		
		// Doc text
		UILabel docLabel = widget.GetChild<UILabel>("Doc");
		docLabel.width = (int)(screenSize.x - 748);
		// Integer division sets x to minus half the width, so a width of 1172 (a 1920 screen)
		// gives -586.
		docLabel.transform.localPosition = new Vector3(docLabel.width / - 2, docLabel.transform.localPosition.y, docLabel.transform.localPosition.z);
		
		// Populate
		updateGuildInfo();
	}
	
	protected override void _DisposeInternal()
	{
		clearMedals();
		// Removing a handler that was never added does nothing for a C# event, so this line also
		// runs safely when the constructor skipped the subscription.
		Player.Current.PropertyChanged -= playerPropertyChanged;
		dialog.Data.PropertyChanged -= dialogDataPropertyChanged;
		
		base._DisposeInternal();
	}
	
	private void dialogDataPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs args)
	{
		updateGuildInfo();
	}
	
	/// <summary>
	/// Shows the player's gift count on the Gift button with group separators (1234 as "1,234"), or
	/// hides it when the count is zero. While guild gifts are disabled the notification is left
	/// untouched.
	/// </summary>
	private void updatePlayerGuildGiftNotification ()
	{
		// Update notification
		if (!GameSettings2.Current.GuildGiftDisabled)
		{
			GameObject notification = UIObject.GetChild("Intro", "Extra", "Gift", "Notification");
			if (Player.Current.GiftCount > 0)
			{
				notification.SetActive(true);
				
				notification.GetChild<UILabel>("Label").text = Player.Current.GiftCount.ToString("#,0");
				
				WidgetLayoutHelper.ResetAnchors(notification);
				return;
			}
			
			// Hide notification
			notification.SetActive(false);
		}
	}
	
	/// <summary>
	/// Runs at construction and again on each guild data change. It writes the labels, visibility
	/// and positions of the intro panel from dialog.Data and the current settings.
	/// </summary>
	private void updateGuildInfo ()
	{
		// Update guild info
		UIWidget part = UIObject.GetChild<UIWidget>("Intro");
		
		// Update Avatar
		avatar = new EmblemView(part.GetChild("Avatar"));
		avatar.SetEmblem(Emblem.FromPacked(dialog.Data.CoA));
		
		// Update Detail
		UIWidget detail = part.GetChild<UIWidget>("Detail");
		
		detail.GetChild<UILabel>("Name", "Value").text = dialog.Data.Leader;
		detail.GetChild<UILabel>("Title").text = String.Format(Localization.Get("UI_GUILD_HOME_INFO_TITLE"), dialog.Data.Name, dialog.Data.ShortCode);
		detail.GetChild<UILabel>("Member").text = String.Format(Localization.Get("UI_GUILD_MEMBERS_COUNT"), dialog.Data.MemberCount, GameSettings2.Current.ListPageSize);
		detail.GetChild<UILabel>("Language").text = String.Format(Localization.Get("UI_GUILD_HOME_INFO_LANG"), Localization.Get(dialog.Data.Language));
		detail.GetChild<UILabel>("Joinby").text = String.Format(Localization.Get("UI_GUILD_HOME_INFO_JOINBY"), dialog.Data.JoinTypeString);
		detail.GetChild<UILabel>("Faction").text = String.Format(Localization.Get("UI_GUILD_HOME_INFO_FACTION"), Player.GetFactionName(dialog.Data.Faction));
		detail.GetChild<UILabel>("Continent").text = String.Format(Localization.Get("UI_GUILD_HOME_INFO_CONTINENT"), dialog.Data.Continent.KingdomNameWithID);
		detail.GetChild<UILabel>("Req", "Value").text = TextHelper.FormatLocalized("UI_GUILD_HOME_INFO_POWERLVREQ", new object[] { dialog.Data.PowerLvRequired });
		
		WidgetLayoutHelper.AdjustWidth(detail.GetChild("Req"), 8f);
		
		// Extra attributes - Honor / Power
		UIWidget extra = part.GetChild<UIWidget>("Extra");
		extra.GetChild<UILabel>("Honor", "Value").text = dialog.Data.Honor.ToString("#,0");
		extra.GetChild<UILabel>("Power", "Value").text = dialog.Data.Power.ToString("#,0");
		
		if (dialog.Data.Homeland.IsUnderGuildWar)
		{
			part.GetChild("Faction").SetActive(false);
		}
		else
		{
			part.GetChild("Faction").SetActive(true);
			
			part.GetChild<UILabel>("Faction", "Value").text = Player.GetFactionName(dialog.Data.Faction);
			part.GetChild<UIPrefabLoader>("Faction").Prefab = Player.GetFactionIconName(dialog.Data.Faction);
		}
		
		// Own guild
		if (Player.Current.IsSameGuild(dialog.Data))
		{
			extra.GetChild("Gift").SetActive(!GameSettings2.Current.GuildGiftDisabled);
			extra.GetChild("Apply").SetActive(false);
			
			updatePlayerGuildGiftNotification();
			
			// Click
			extra.GetChild("Gift").GetEventListener().onClick = returnToHomePage;
		}
		else
		{
			extra.GetChild("Gift").SetActive(false);
			
			// Currently apply status
			UISprite applyButton = extra.GetChild<UISprite>("Apply");
			// For join types 0 and 1 the apply sprite becomes "empty" only when the player's level
			// is below PowerLvRequired (level 9 against 10 does, level 10 does not). Type 1 also
			// changes the label key, type 2 always uses "empty", and any other value keeps the
			// sprite.
			switch (dialog.Data.JoinType)
			{
			case 0:
				if (Player.Current.Level < dialog.Data.PowerLvRequired)
				{
					applyButton.spriteName = "empty";
				}
				break;
			case 1:
				if (Player.Current.Level < dialog.Data.PowerLvRequired)
				{
					applyButton.spriteName = "empty";
				}
				
				// Label
				applyButton.GetChild<UILocalize>("Label").key = "UI_GUILD_HOME_APPLY";
				break;
			case 2:
				applyButton.spriteName = "empty";
				break;
			}
			
			// The button is shown for every join type; dialogButtonClicked decides what a tap
			// does.
			applyButton.gameObject.SetActive(true);
			
			// Click
			applyButton.GetEventListener().onClick = dialogButtonClicked;
		}
		
		part.GetChild<UILabel>("Title_V", StringTable.Get(-474622568)).text = dialog.Data.GiftLevel.ToString();
		
		// Doc text
		UILabel docLabel = UIObject.GetChild<UILabel>("Intro", "Doc");
		docLabel.text = TextHelper.LocalizeOrDefault(dialog.Data.Description);
		
		bool giftDisabled = GameSettings2.Current.GuildGiftDisabled;
		
		part.GetChild("Title_V").SetActive(!giftDisabled);
		part.GetChild("HelpL01").SetActive(!giftDisabled);
		part.GetChild("HelpL02").SetActive(!giftDisabled);
		
		Guild data = dialog.Data;
		if (data.Homeland.IsUnderGuildWar)
		{
			part.GetChild("GLandID").SetActive(true);
			part.GetChild<UILabel>("GLandID", "Value").text = data.GuildRegionCount.ToString("#,0");
		}
		else
		{
			part.GetChild("GLandID").SetActive(false);
			
			Continent arenaInfo = data.CurrentContinent;
			// The Condition block needs a continent with details and a nonzero jpk. Only jpk 1
			// writes a value, so any other nonzero jpk keeps the label's previous text.
			if (arenaInfo != null && arenaInfo.Details != null && arenaInfo.Details.jpk != 0)
			{
				part.GetChild("Condition").SetActive(true);
				part.GetChild<UISprite>("Condition", "Image").spriteName = BattleReport.GetPointsIcon(arenaInfo.Details.jpk);
				part.GetChild<UILocalize>("Condition", "Label").key = BattleReport.GetSideIcon(arenaInfo.Details.jpk);
				
				switch (arenaInfo.Details.jpk)
				{
				case 1:
					part.GetChild<UILabel>("Condition", "Value").text = data.ArenaPoints.ToString("#,0");
					break;
				}
			}
			else
			{
				part.GetChild("Condition").SetActive(false);
			}
		}
		
		Vector3 rightTextPosition = part.GetChild("Troop").transform.localPosition;
		// These are the no-medal positions. The gift area adds 130 units, so Troop sits at -570 or
		// -700 and Doc sits 50 lower; populateMedals moves both further down when medals exist.
		rightTextPosition.y = (giftDisabled ? -570 : -700);
		part.GetChild("Troop").transform.localPosition = rightTextPosition;
		
		rightTextPosition = part.GetChild("Doc").transform.localPosition;
		rightTextPosition.y = (giftDisabled ? -620 : -750);
		part.GetChild("Doc").transform.localPosition = rightTextPosition;
		
		populateMedals(part.GetChild("Medal"));
		
		WidgetLayoutHelper.ResetAnchors(UIObject);
	}
	
	private void playerPropertyChanged (object sender, System.ComponentModel.PropertyChangedEventArgs args)
	{
		PropertyNameCollection names = new PropertyNameCollection(args);
		
		if (names.Contains("GiftCount"))
		{
			updatePlayerGuildGiftNotification();
		}
	}
	
	private void dialogButtonClicked (GameObject gameObject)
	{
		// Join type 0 uses RequestJoinGuildThen with closeDialog as its follow-up. Every other
		// type, 2 included, calls RequestJoinGuild and leaves the dialog open.
		if (dialog.Data.JoinType == 0)
		{
			joinGuildAndClose();
		}
		else
		{
			dialogApplyButtonClicked();
		}
	}
	
	private void dialogApplyButtonClicked ()
	{
		Guild.RequestJoinGuild(dialog.Data);
	}
	
	private void joinGuildAndClose ()
	{
		Guild.RequestJoinGuildThen(dialog.Data, closeDialog);
	}
	
	private void clearMedals ()
	{
		for (int i = 0; i < medals.Count; i ++)
		{
			PrefabSlotControl medal = medals[i];
			ResourceHelper.DestroyAndClear(ref medal);
		}
		
		medals.Clear();
	}
	
	/// <summary>
	/// The container is hidden and the old slots are destroyed first, so a guild with a null or
	/// empty medal array shows none.
	/// </summary>
	private void populateMedals (GameObject medalContainer)
	{
		// Clear
		medalContainer.SetActive(false);
		clearMedals();
		
		// Set
		Guild data = dialog.Data;
		if (data != null && data.Medals != null && data.Medals.Length > 0)
		{
			medalContainer.SetActive(true);
			
			int i;
			GameObject grid = medalContainer.GetChild("Mask/Grid");
			for (i = 0; i < data.Medals.Length; i ++)
			{
				PrefabSlotControl medal = new PrefabSlotControl(grid);
				medal.UIObject.name = String.Format("Medal_{0:00}", i);
				medal.SetItem(data.Medals[i]);
				
				medals.Add(medal);
			}

			Vector2 screenSize = AppEnvironment.GetManualScreenSize();
			
			UIGrid gridComp = grid.GetComponent<UIGrid>();
			
			// Columns fill the width left after 720 units, with a floor of 1 so the row count
			// never divides by zero. At 1920 with cells 256 wide, 1200 / 256 truncates to 4.
			gridComp.maxPerLine = Mathf.Max(1, (int)((screenSize.x - 720) / gridComp.cellWidth));
			
			int count = Mathf.CeilToInt((float)medals.Count / gridComp.maxPerLine);
			UIWidget widget = medalContainer.GetComponent<UIWidget>();
			
			// Reposition
			widget.topAnchor.Set(1, (GameSettings2.Current.GuildGiftDisabled ? (-534) : (-664)));
			widget.bottomAnchor.Set(1, (GameSettings2.Current.GuildGiftDisabled ? (-534) : (-664)) - 256 * count - 60);
			
			Vector3 pos = UIObject.GetChild("Intro", "Troop").transform.localPosition;
			// Troop and Doc drop by the same block height from their no-medal positions. With 3
			// rows and gifts enabled, Troop ends at -1528 and Doc at -1578.
			pos.y = (GameSettings2.Current.GuildGiftDisabled ? (-570) : (-700)) - (256 * count + 60);
			
			UIObject.GetChild("Intro", "Troop").transform.localPosition = pos;
			
			pos = UIObject.GetChild("Intro", "Doc").transform.localPosition;
			pos.y = (GameSettings2.Current.GuildGiftDisabled ? (-620) : (-750)) - (256 * count + 60);
			
			UIObject.GetChild("Intro", "Doc").transform.localPosition = pos;
			
			// Columns are recomputed and the grid is repositioned later through UpdateManager,
			// once the new slots exist under the grid.
			Mineria.Utils.UpdateManager.BeginInvoke(() => 
			{
				Vector2 screenSize_ = AppEnvironment.GetManualScreenSize();
				gridComp.maxPerLine = Mathf.Max(1, (int)((screenSize_.x - 720) / gridComp.cellWidth));
				gridComp.Reposition();
			});
		}
	}
	
	private void returnToHomePage (GameObject gameObject)
	{
		dialog.SelectPage("UI_Guild_HomeInfo");
	}
	
	private void closeDialog ()
	{
		dialog.CloseDialog();
	}
}
