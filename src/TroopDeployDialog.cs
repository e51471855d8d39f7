/*
 * Lets the player pick troops from a city, or confirm an existing army, and send them on a march
 * to a map cell to attack, gather or reinforce. Troops move between two observable lists,
 * available and selected, and every change to the selected list rebuilds the slot grid and
 * refreshes the counters through events that are hooked at the end of initialization. Confirming
 * checks gold, unit count, army size and temple capacity. SendFromCity or SendFromArmy then picks
 * a request by target kind, shows route markers and closes the dialog. A small context object
 * receives the deferred server reply, hides the markers and, on success, updates the army, report,
 * gold and city troops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SH.Model;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Network;
using Mineria.Utils;
using UnityEngine;

public sealed partial class TroopDeployDialog : UIDialog, ITickSource
{
	/// <summary>
	/// Returns the field itself, so a caller that changes it raises the events hooked in
	/// _InitializeDialog and so triggers grid and counter refreshes.
	/// </summary>
	public ObservableList<Troop> GetSelectedTroops()
	{
		return this.selectedTroops;
	}

	/// <summary>
	/// Returns the available list field itself, which the preset dialog and the selection handlers
	/// change in place.
	/// </summary>
	public ObservableList<Troop> GetAvailableTroops()
	{
		return this.unselectedTroops;
	}

	/// <summary>
	/// The hero entry is split off before counting, so the hero never counts toward this total.
	/// ConfirmDeployment needs this total to be above zero before a city march is sent.
	/// </summary>
	public long GetSelectedUnitCount()
	{
		Troop[] array;
		this.SplitHeroTroop(this.selectedTroops, out array);
		return Troop.CalculateUnitCount(array);
	}

	/// <summary>
	/// Gives the remaining temple capacity: the cap minus the count fetched from the server. With a
	/// cap of 5000 and 3200 already present it returns 1800. Before the reply arrives the stored
	/// count is 0, so it returns the full cap. The preset dialog receives this dialog as its tick
	/// source in defense mode.
	/// </summary>
	public long Ticks()
	{
		return this.targetAttackable.Info.TempleTroopCap - this._realCellTroopCount;
	}

	/// <summary>
	/// Measures from the target cell's center to the source city's point or the army's displayed
	/// point, passing the negation of attackFromInternal. If neither source is set it returns 0.
	/// </summary>
	public float GetTravelSeconds()
	{
		float result = 0f;
		if (this.targetFriendly != null)
		{
			result = (float)Player.Current.GetTravelTime(this.targetAttackable.CenterMapPoint, this.targetFriendly.MapPoint, !this.attackFromInternal).TotalSeconds;
		}
		else if (this.targetArmy != null)
		{
			result = (float)Player.Current.GetTravelTime(this.targetAttackable.CenterMapPoint, this.targetArmy.CurrentDisplayMapPoint, !this.attackFromInternal).TotalSeconds;
		}
		return result;
	}

	/// <summary>
	/// Picks its endpoints the same way as GetTravelSeconds and returns false when neither source
	/// is set. Initialization uses it to queue the temple warning.
	/// </summary>
	public bool IsPathAcrossTemple()
	{
		bool result = false;
		if (this.targetFriendly != null)
		{
			result = WayPoint.IsPathAcrossTemple(this.targetAttackable.CenterMapPoint, this.targetFriendly.MapPoint);
		}
		else if (this.targetArmy != null)
		{
			result = WayPoint.IsPathAcrossTemple(this.targetAttackable.CenterMapPoint, this.targetArmy.CurrentDisplayMapPoint);
		}
		return result;
	}

	/// <summary>
	/// Defense mode means the target is a temple owned by a member of the current player's guild.
	/// It controls the external counter, the troop-count request, the capacity checks on confirm
	/// and the limit used by auto-select.
	/// </summary>
	private bool IsDefenseMode()
	{
		return this.targetAttackable.Type == MapCell.MAP_CELL_TYPE_TEMPLE && this.targetAttackable.IsOwnedByGuildMember(Player.Current);
	}

	/// <summary>
	/// Both labels are assigned only in the city-source branch of initialization, so for an army
	/// source this does nothing. The hero is left out of every figure.
	/// </summary>
	private void UpdateResourceWeightTexts()
	{
		if (this._resourceLoad != null && this._goldLoad != null)
		{
			Troop[] array;
			this.SplitHeroTroop(this.selectedTroops, out array);
			if (this.targetAttackable.Type == MapCell.MAP_CELL_TYPE_GOLD)
			{
				// For a gold cell the label shows gold load multiplied by SpawnDensity; for any
				// other cell it shows resource load.
				this._resourceLoad.text = string.Format(StringTable.igx(-474646318), Troop.CalculateGoldLoad(array, Player.Current) * GameSettings2.Current.SpawnDensity);
			}
			else
			{
				this._resourceLoad.text = string.Format(StringTable.igx(-474646318), Troop.CalculateResourceLoad(array, Player.Current));
			}
			// Despite its name, this label shows used unit space over the main city's maximum army
			// size.
			this._goldLoad.text = string.Format(StringTable.igx(-474635017), Troop.CalculateUnitSpace(array, Player.Current), Player.Current.MainCity.MaxArmySize);
			WidgetLayoutHelper.ResetAnchors(this._troopSizeAdjusting);
		}
	}

	/// <summary>
	/// Runs with the arguments given to OpenDialog. The order matters: lists and widgets are set up
	/// first, then the source branch fills the lists, then costs, travel time and click handlers
	/// are set. The grid is built explicitly before the change events are hooked, so the initial
	/// fill does not fire the handlers.
	/// </summary>
	protected void _InitializeDialog(MapCell targetAttackable, object targetFriendlyOrArmy, bool attackFromInternal, bool repatriate)
	{
		base._animation = UIDialog.AnimationType.None;
		base._backgroundMode = UIDialog.BackgroundMode.LightDismiss;
		base._fullScreenEffect = UIDialog.FullScreenEffect.BottomHalf;
		this.selectedTroops = new ObservableList<Troop>(StringTable.igx(-474667323), false, true);
		this.unselectedTroops = new ObservableList<Troop>();
		this._troopItems = new List<TroopItemControl>();
		this._scrollParent = MineriaExtensions.GetChild(this.DialogObject, StringTable.igx(-474648953));
		this._troopSizeInternal = MineriaExtensions.GetChild<UISprite>(this.DialogObject, StringTable.igx(-474631528));
		this._troopSizeContainer = MineriaExtensions.GetChild<UIWidget>(this.DialogObject, StringTable.igx(-474667352));
		this._troopSizeExternal = MineriaExtensions.GetChild<UIWidget>(this.DialogObject, StringTable.igx(-474667335));
		this._troopSizeQuantity = MineriaExtensions.GetChild<UIWidget>(this.DialogObject, StringTable.igx(-474667377));
		// Starts in fill mode, so the first auto-select click fills the selection.
		this._autoSelectFills = true;
		this.targetAttackable = targetAttackable;
		this.attackFromInternal = attackFromInternal;
		this.repatriate = repatriate;
		// In defense mode the external counter is shown with the temple name, and the temple's
		// current troop count is requested. The reply lands later in
		// HandleRetrieveTempleTroopSlotSuccess; until then _realCellTroopCount stays 0.
		if (this.IsDefenseMode())
		{
			this._troopSizeExternal.gameObject.SetActive(true);
			MineriaExtensions.GetChild<UILabel>(this._troopSizeExternal, new object[]
			{
				StringTable.igx(-474624785)
			}).text = TextHelper.FormatLocalized(StringTable.igx(-474667361), new object[]
			{
				this.targetAttackable.Name
			});
			// The continent id and the cell X and Y go into the request's PlayerName, Season and
			// Count fields.
			new PlayerStatusHandler().WithRequest(new LordInfoRequest
			{
				PlayerName = this.targetAttackable.Continent.Id,
				Season = this.targetAttackable.X,
				Count = this.targetAttackable.Y
			}).SetDeferredHandler(new ServerRequest<LordInfoRequest, MapCellResponse2>.ResponseCallback(this.HandleRetrieveTempleTroopSlotSuccess));
		}
		else
		{
			this._troopSizeExternal.gameObject.SetActive(false);
		}
		// City source: the available list gets the main hero as a one-unit troop, when heroes are
		// enabled and it is inside the city, plus the result of Clone on each city troop. The
		// city's own troop list changes only when a successful reply removes the troops that were
		// sent.
		if (targetFriendlyOrArmy is CityBase)
		{
			this.targetFriendly = targetFriendlyOrArmy as CityBase;
			if (GameSettings2.Current.EnableHero && Player.Current.MainHero.IsInsideCity)
			{
				this.unselectedTroops.Add(new Troop
				{
					Type = Player.Current.MainHero.HeroId,
					Level = Player.Current.MainHero.Level,
					Amount = 1L
				});
			}
			for (int i = 0; i < this.targetFriendly.troops.Count; i++)
			{
				this.unselectedTroops.Add((Troop)this.targetFriendly.troops[i].Clone());
			}
			// The preset dialog is opened on a later update. UpdatePresets checks IsDisposed in
			// case this dialog has closed by then.
			UpdateManager.BeginInvoke(new Action(this.UpdatePresets));
			MineriaExtensions.GetChild<UILabel>(this.DialogObject, new object[]
			{
				StringTable.igx(-474635600),
				StringTable.igx(-474642339)
			}).text = Localization.Get(StringTable.igx(-474667189));
			MineriaExtensions.GetChild(this.DialogObject, StringTable.igx(-474640753)).SetActive(true);
			MineriaExtensions.GetChild<UILabel>(this.DialogObject, new object[]
			{
				StringTable.igx(-474640753),
				StringTable.igx(-474624785)
			}).text = Localization.Get(StringTable.igx(-474660606));
			MineriaExtensions.GetChild(this.DialogObject, new object[]
			{
				StringTable.igx(-474667352),
				StringTable.igx(-474667218),
				StringTable.igx(-474642339)
			}).SetActive(false);
			GameObject loadContainer = MineriaExtensions.GetChild(this.DialogObject, new object[]
			{
				StringTable.igx(-474667352),
				StringTable.igx(-474667218),
				StringTable.igx(-474667205)
			});
			// A gold cell hides one load child and binds the gold-load label. Any other cell hides
			// the other child and binds the resource-load label.
			if (targetAttackable.Type == MapCell.MAP_CELL_TYPE_GOLD)
			{
				MineriaExtensions.GetChild(loadContainer, StringTable.igx(-474627752)).SetActive(false);
				this._resourceLoad = MineriaExtensions.GetChild<UILabel>(loadContainer, new object[]
				{
					StringTable.igx(-474628465),
					StringTable.igx(-474667210)
				});
			}
			else
			{
				MineriaExtensions.GetChild(loadContainer, StringTable.igx(-474628465)).SetActive(false);
				this._resourceLoad = MineriaExtensions.GetChild<UILabel>(loadContainer, new object[]
				{
					StringTable.igx(-474627752),
					StringTable.igx(-474667263)
				});
			}
			this._troopSizeAdjusting = MineriaExtensions.GetChild(this.DialogObject, new object[]
			{
				StringTable.igx(-474667352),
				StringTable.igx(-474667218),
				StringTable.igx(-474648826)
			});
			this._goldLoad = MineriaExtensions.GetChild<UILabel>(this._troopSizeAdjusting, StringTable.igx(-474636089));
			loadContainer.SetActive(true);
			this._troopSizeAdjusting.SetActive(true);
			this._troopSizeQuantity.gameObject.SetActive(true);
			this.UpdateResourceWeightTexts();
		}
		else if (targetFriendlyOrArmy is Army)
		{
			this.targetArmy = targetFriendlyOrArmy as Army;
			if (this.targetArmy.Hero != null)
			{
				this.selectedTroops.Add(this.targetArmy.Hero);
			}
			this.selectedTroops.AddRange(this.targetArmy.Troops);
			MineriaExtensions.GetChild<UILabel>(this.DialogObject, new object[]
			{
				StringTable.igx(-474635600),
				StringTable.igx(-474642339)
			}).text = string.Format(Localization.Get(StringTable.igx(-474648761)), this.targetArmy.Name);
			MineriaExtensions.GetChild(this.DialogObject, StringTable.igx(-474640753)).SetActive(false);
			this._troopSizeQuantity.gameObject.SetActive(false);
		}
		// This is the default confirm label. External sends replace it below according to the
		// target kind.
		string text = Localization.Get(StringTable.igx(-474667247));
		// The gold cost is a tier value indexed by city hall level: RallyDurations for internal
		// sends and BoostDurations for external ones.
		if (attackFromInternal)
		{
			this._requiredGold = (int)GameSettings2.GetTierValue(GameSettings2.Current.RallyDurations, (int)Player.Current.MainCity.CityHall.Level);
		}
		else
		{
			// An unowned resource gets the gather label, a temple gets the temple label and
			// anything else gets the attack label. The same order of branches is used in
			// SendFromCity and SendFromArmy.
			if (this.targetAttackable.IsResource && !this.targetAttackable.HasOwner)
			{
				text = Localization.Get(StringTable.igx(-474667036));
			}
			else if (this.targetAttackable.Type == MapCell.MAP_CELL_TYPE_TEMPLE)
			{
				text = Localization.Get(StringTable.igx(-474631519));
			}
			else
			{
				text = Localization.Get(StringTable.igx(-474631459));
			}
			this._requiredGold = (int)GameSettings2.GetTierValue(GameSettings2.Current.BoostDurations, (int)Player.Current.MainCity.CityHall.Level);
		}
		// A positive cost shows the cost icon and amount and moves the confirm label down 18
		// units. Otherwise both are hidden and the label goes back to the center.
		if (this._requiredGold > 0)
		{
			MineriaExtensions.GetChild(this.DialogObject, new object[]
			{
				StringTable.igx(-474660247),
				StringTable.igx(-474628465)
			}).SetActive(true);
			MineriaExtensions.GetChild(this.DialogObject, new object[]
			{
				StringTable.igx(-474660247),
				StringTable.igx(-474638029)
			}).SetActive(true);
			MineriaExtensions.GetChild(this.DialogObject, new object[]
			{
				StringTable.igx(-474660247),
				StringTable.igx(-474624785)
			}).transform.localPosition = new Vector3(0f, -18f, 0f);
			MineriaExtensions.GetChild<UILabel>(this.DialogObject, new object[]
			{
				StringTable.igx(-474660247),
				StringTable.igx(-474638029)
			}).text = this._requiredGold.ToString(StringTable.igx(-474631807));
		}
		else
		{
			MineriaExtensions.GetChild(this.DialogObject, new object[]
			{
				StringTable.igx(-474660247),
				StringTable.igx(-474628465)
			}).SetActive(false);
			MineriaExtensions.GetChild(this.DialogObject, new object[]
			{
				StringTable.igx(-474660247),
				StringTable.igx(-474638029)
			}).SetActive(false);
			MineriaExtensions.GetChild(this.DialogObject, new object[]
			{
				StringTable.igx(-474660247),
				StringTable.igx(-474624785)
			}).transform.localPosition = new Vector3(0f, 0f, 0f);
		}
		// When this player bonus is positive, the label shows the base travel time and that time
		// multiplied by (1 + bonus). For example, 120 s with a bonus of 0.25 shows 120 s and 150
		// s.
		float bonus = CityBonus.GetBonusValue(19, Player.Current.Bonus);
		if (bonus > 0f)
		{
			float num = this.GetTravelSeconds();
			MineriaExtensions.GetChild<UILabel>(this.DialogObject, new object[]
			{
				StringTable.igx(-474667218),
				StringTable.igx(-474622543)
			}).text = string.Format(StringTable.igx(-474667064), TextHelper.FormatDuration(TimeSpan.FromSeconds((double)num)), TextHelper.FormatDuration(TimeSpan.FromSeconds((double)(num * (1f + bonus)))));
		}
		else
		{
			MineriaExtensions.GetChild<UILabel>(this.DialogObject, new object[]
			{
				StringTable.igx(-474667218),
				StringTable.igx(-474622543)
			}).text = TextHelper.FormatDuration(TimeSpan.FromSeconds((double)this.GetTravelSeconds()));
		}
		MineriaExtensions.GetChild<UILabel>(this.DialogObject, new object[]
		{
			StringTable.igx(-474660247),
			StringTable.igx(-474624785)
		}).text = text;
		MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(this.DialogObject, StringTable.igx(-474640753))).onClick = new UIEventListener.VoidDelegate(this.ToggleAutoSelect);
		MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(this.DialogObject, new object[]
		{
			StringTable.igx(-474667377),
			StringTable.igx(-474657013)
		})).onClick = new UIEventListener.VoidDelegate(this.ShowTroopSelect);
		MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(this.DialogObject, new object[]
		{
			StringTable.igx(-474667377),
			StringTable.igx(-474667102)
		})).onClick = new UIEventListener.VoidDelegate(this.OnFirstPresetClicked);
		MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(this.DialogObject, new object[]
		{
			StringTable.igx(-474667377),
			StringTable.igx(-474667076)
		})).onClick = new UIEventListener.VoidDelegate(this.OnSecondPresetClicked);
		MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(this.DialogObject, new object[]
		{
			StringTable.igx(-474667377),
			StringTable.igx(-474667122)
		})).onClick = new UIEventListener.VoidDelegate(this.OnThirdPresetClicked);
		MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(this.DialogObject, StringTable.igx(-474660247))).onClick = new UIEventListener.VoidDelegate(this.OnConfirmClicked);
		// This first build is explicit because the change events are hooked only on the next two
		// lines.
		this.RefreshTroopGrid();
		this.selectedTroops.CollectionChanged += new EventHandler<CollectionChangedEventArgs>(this.OnSelectedTroopsChanged);
		this.selectedTroops.PropertyChanged += new PropertyChangedEventHandler(this.OnSelectedTroopPropertyChanged);
		if (this.IsPathAcrossTemple())
		{
			// Queued for a later update rather than shown during initialization.
			UpdateManager.BeginInvoke(new Action(TroopDeployDialog.ShowTempleWarning));
		}
	}

	/// <summary>
	/// Returns every selected troop to the available list and clears the selection. Then, for each
	/// preset entry, it takes the first available entry of the same Type and moves the smaller
	/// amount at that entry's level. A preset of 300 of a type with 120 available moves 120. Types
	/// with nothing available are skipped, and a null preset changes nothing.
	/// </summary>
	private void ApplyPreset(int presetIndex)
	{
		Troop[] array = Player.Current.GetTroops(presetIndex);
		if (array != null)
		{
			// The troops must go back to the available list before Clear, or they would be lost
			// from both lists.
			for (int i = 0; i < this.selectedTroops.Count; i++)
			{
				Troop.AddTroop(this.unselectedTroops, this.selectedTroops[i]);
			}
			this.selectedTroops.Clear();
			for (int j = 0; j < array.Length; j++)
			{
				for (int k = 0; k < this.unselectedTroops.Count; k++)
				{
					if (array[j].Type == this.unselectedTroops[k].Type)
					{
						Troop troopToApply = new Troop
						{
							Type = array[j].Type,
							Amount = Math.Min(array[j].Amount, this.unselectedTroops[k].Amount),
							Level = this.unselectedTroops[k].Level
						};
						Troop.AddTroop(this.selectedTroops, troopToApply);
						Troop.RemoveTroop(this.unselectedTroops, troopToApply, false);
						// Only the first matching available entry is used for each preset type,
						// even if the type appears at several levels.
						break;
					}
				}
			}
			this.RefreshTroopGrid();
		}
	}

	/// <summary>
	/// Gold is checked first. A city source then needs a positive unit count, unit space within the
	/// main city's maximum army size, and room under the temple cap in defense mode. An army source
	/// is checked only against the temple cap.
	/// </summary>
	private void ConfirmDeployment()
	{
		if (Player.Current.MainCity.GoldAvailable >= this._requiredGold)
		{
			if (this.targetFriendly != null)
			{
				if (this.GetSelectedUnitCount() > 0L)
				{
					if (Troop.CalculateUnitSpace(this.selectedTroops, Player.Current) <= Player.Current.MainCity.MaxArmySize)
					{
						if (this.IsDefenseMode() && Troop.CalculateUnitCount(this.selectedTroops) + this._realCellTroopCount > this.targetAttackable.Info.TempleTroopCap)
						{
							MessageDialog2.ShowErrorCode(ServerError.ERROR_TEMPLE_EXCEED_TROOP_CAPACITY);
						}
						else
						{
							this.SendFromCity();
						}
					}
					else
					{
						MessageDialog2.ShowNotice(TextHelper.FormatLocalized(StringTable.igx(-474667296), new object[]
						{
							Player.Current.MainCity.MaxArmySize
						}));
					}
				}
				else
				{
					MessageDialog2.ShowNotice(Localization.Get(StringTable.igx(-474667112)));
				}
			}
			else if (this.targetArmy != null)
			{
				if (this.IsDefenseMode() && Troop.CalculateUnitCount(this.selectedTroops) + this._realCellTroopCount > this.targetAttackable.Info.TempleTroopCap)
				{
					MessageDialog2.ShowErrorCode(ServerError.ERROR_TEMPLE_EXCEED_TROOP_CAPACITY);
				}
				else
				{
					this.SendFromArmy();
				}
			}
		}
		else
		{
			// The shortfall, for example 500 needed with 300 available giving 200, is mapped
			// through the ScoutTiers curve and rounded up to get the amount shown. When the
			// shortage dialog closes, OnGoldPurchased runs.
			ResourceShortageDialog.Open((long)Math.Ceiling(GeometryUtil.InterpolateCurve(GameSettings2.Current.ScoutTiers, this._requiredGold - Player.Current.MainCity.GoldAvailable))).AddCloseListener(new Action(this.OnGoldPurchased));
		}
	}

	/// <summary>
	/// The events are unhooked before Clear, so clearing does not rebuild the grid of a dialog that
	/// is being destroyed. The preset dialog is closed and every slot control is disposed before
	/// the base teardown.
	/// </summary>
	protected override void _DestroyDialog()
	{
		if (this.selectedTroops != null)
		{
			this.selectedTroops.CollectionChanged -= new EventHandler<CollectionChangedEventArgs>(this.OnSelectedTroopsChanged);
			this.selectedTroops.PropertyChanged -= new PropertyChangedEventHandler(this.OnSelectedTroopPropertyChanged);
			this.selectedTroops.Clear();
		}
		if (this._presetDialog != null)
		{
			this._presetDialog.CloseDialog();
			this._presetDialog = null;
		}
		for (int i = 0; i < this._troopItems.Count; i++)
		{
			this._troopItems[i].Dispose();
		}
		this._troopItems.Clear();
		base._DestroyDialog();
	}

	/// <summary>
	/// An army whose cell is under attack cannot be sent. Internal sends reinforce, and a temple
	/// first asks for confirmation through ConfirmDialog.ShowOnce. External sends gather from an
	/// unowned resource, attack a temple after confirmation, or attack any other cell.
	/// </summary>
	private void SendFromArmy()
	{
		if (!ContinentManager.Instance.IsArmyCellUnderAttack(this.targetArmy))
		{
			if (this.attackFromInternal)
			{
				if (this.targetAttackable.Type == MapCell.MAP_CELL_TYPE_TEMPLE)
				{
					ConfirmDialog.ShowOnce(this.targetAttackable.Info.Name, TextHelper.FormatLocalized(StringTable.igx(-474666887), new object[]
					{
						this.targetAttackable.Info.Name
					}), StringTable.igx(-474666914), new Action(this.ReinforceTempleWithArmy));
				}
				else
				{
					this.ReinforceCellWithArmy();
				}
			}
			else if (this.targetAttackable.IsResource && !this.targetAttackable.HasOwner)
			{
				this.GatherResourceWithArmy();
			}
			else if (this.targetAttackable.Type == MapCell.MAP_CELL_TYPE_TEMPLE)
			{
				ConfirmDialog.ShowOnce(Localization.Get(StringTable.igx(-474630924)), Localization.Get(StringTable.igx(-474666953)), StringTable.igx(-474666990), new Action(this.AttackCellWithArmy));
			}
			else
			{
				this.AttackCellWithArmy();
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_SOURCE_UNDER_ATTACK);
		}
	}

	/// <summary>
	/// Follows the same branching as SendFromArmy, plus a check that the number of active marches
	/// is below the city's march queue size.
	/// </summary>
	private void SendFromCity()
	{
		if (!this.targetFriendly.IsUnderAttack)
		{
			if (Player.Current.Report.ActiveMarches.Count < Player.Current.MainCity.MaxMarchQueue)
			{
				if (this.attackFromInternal)
				{
					if (this.targetAttackable.Type == MapCell.MAP_CELL_TYPE_TEMPLE)
					{
						ConfirmDialog.ShowOnce(this.targetAttackable.Info.Name, TextHelper.FormatLocalized(StringTable.igx(-474666887), new object[]
						{
							this.targetAttackable.Info.Name
						}), StringTable.igx(-474666914), new Action(this.ReinforceTempleFromCity));
					}
					else
					{
						this.ReinforceCellFromCity();
					}
				}
				else if (this.targetAttackable.IsResource && !this.targetAttackable.HasOwner)
				{
					this.GatherResourceFromCity();
				}
				else if (this.targetAttackable.Type == MapCell.MAP_CELL_TYPE_TEMPLE)
				{
					ConfirmDialog.ShowOnce(Localization.Get(StringTable.igx(-474630924)), Localization.Get(StringTable.igx(-474666953)), StringTable.igx(-474666990), new Action(this.AttackCellFromCity));
				}
				else
				{
					this.AttackCellFromCity();
				}
			}
			else
			{
				MessageDialog2.ShowNotice(TextHelper.FormatLocalized(StringTable.igx(-474666763), new object[]
				{
					Player.Current.MainCity.MaxMarchQueue
				}));
			}
		}
		else
		{
			MessageDialog2.ShowErrorCode(ServerError.ERROR_ATTACK_SOURCE_UNDER_ATTACK);
		}
	}

	/// <summary>
	/// Puts the same marker on both endpoints. HideRouteMarkers must get the same two points for
	/// the markers to be removed.
	/// </summary>
	public static void ShowRouteMarkers(Vector2 from, Vector2 to)
	{
		ContinentManager.Instance.AddMarker(from, 11, 2, StringTable.igx(-474664022));
		ContinentManager.Instance.AddMarker(to, 11, 2, StringTable.igx(-474664022));
	}

	public static void HideRouteMarkers(Vector2 from, Vector2 to)
	{
		ContinentManager.Instance.RemoveMarker(from, 11, 2, StringTable.igx(-474664022));
		ContinentManager.Instance.RemoveMarker(to, 11, 2, StringTable.igx(-474664022));
	}

	/// <summary>
	/// A march reply, as in OnReinforceResponse: the route markers go; only on success is the army
	/// shown and reported and do the gold and the sent troops, if any, leave the city.
	/// </summary>
	private static void ApplyMarchResponse(ArmyBattleResponse response, Vector2 routeStart, MapCell target, int gold, Troop[] troops, CityBase source)
	{
		TroopDeployDialog.HideRouteMarkers(routeStart, target.CenterMapLocation);
		if (response.Error == null)
		{
			ContinentManager.Instance.UpdateArmy(response.ArmyData);
			Player.Current.Report.AddOrUpdateArmy(response.ArmyData);
			Player.Current.MainCity.Gold -= gold;
			for (int i = 0; troops != null && i < troops.Length; i++)
			{
				Troop.RemoveTroop(source.troops, troops[i], true);
			}
		}
	}

	/// <summary>
	/// A troop counts as a hero when the unit data for its type and level says so.
	/// </summary>
	private bool IsHero(Troop troop)
	{
		return Player.Current.GetTile(troop.Type, troop.Level).IsHero;
	}

	/// <summary>
	/// Splits the list into a hero and the remaining troops. The hero is null when there is none,
	/// and if several entries are heroes the last one is returned. troopSkeleton is always set to
	/// an array, which may be empty.
	/// </summary>
	private Troop SplitHeroTroop(IList<Troop> troops, out Troop[] troopSkeleton)
	{
		Troop result = null;
		List<Troop> list = new List<Troop>();
		for (int i = 0; i < troops.Count; i++)
		{
			if (this.IsHero(troops[i]))
			{
				result = troops[i];
			}
			else
			{
				list.Add(troops[i]);
			}
		}
		troopSkeleton = list.ToArray();
		return result;
	}

	/// <summary>
	/// The dialog closes right away; AttackContext handles the server reply.
	/// </summary>
	private void AttackCellFromCity()
	{
		Troop[] array;
		Troop hero = this.SplitHeroTroop(this.selectedTroops, out array);
		TroopDeployDialog.SendCityMarch(this.targetFriendly, hero, array, this.targetAttackable, this._requiredGold, false);
		this.CloseDialog();
	}

	/// <summary>
	/// Everything the reply needs is stored in an AttackContext, so the static handler keeps no
	/// reference to the dialog. Y is 2 when isAttack is true and 0 otherwise.
	/// </summary>
	private static void SendCityMarch(CityBase source, Troop hero, Troop[] troops, MapCell targetCell, int requiredGold, bool isAttack)
	{
		AttackContext context = new AttackContext();
		context.targetCell = targetCell;
		context.goldCost = requiredGold;
		context.troops = troops;
		context.garrison = source;
		context.isAttack = isAttack;
		context.heroTroop = hero;
		TroopDeployDialog.ShowRouteMarkers(Player.Current.MainCity.MapLocation, context.targetCell.CenterMapLocation);
		GuildActionRequest request = new GuildActionRequest();
		TroopTransferRequest transfer = new TroopTransferRequest();
		transfer.Message = context.targetCell.Continent.Id;
		transfer.SourceCityId = context.targetCell.X;
		transfer.TargetCityId = context.targetCell.Y;
		transfer.Troops = context.troops;
		transfer.LeadTroop = context.heroTroop;
		transfer.SourceName = Army.GetRandomName();
		transfer.Y = (context.isAttack ? 2 : 0);
		request.WithRequest(transfer).SetDeferredHandler(new ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback(context.OnMarchResponse));
	}

	/// <summary>
	/// OnTempleReinforceResponse is combined with any handler the request already has, so both run
	/// on the reply. The context keeps a reference to this dialog and reads the target and gold
	/// cost from it at reply time, after the dialog has closed.
	/// </summary>
	private void ReinforceTempleFromCity()
	{
		AttackTroopsContext context = new AttackTroopsContext();
		context.owner = this;
		TroopDeployDialog.ShowRouteMarkers(Player.Current.MainCity.MapLocation, this.targetAttackable.CenterMapLocation);
		Troop hero = this.SplitHeroTroop(this.selectedTroops, out context.troops);
		ServerRequest<TroopTransferRequest, ArmyBattleResponse> request = new SpecialEventNetTask().WithRequest(new TroopTransferRequest
		{
			Message = this.targetAttackable.Continent.Id,
			SourceCityId = this.targetAttackable.X,
			TargetCityId = this.targetAttackable.Y,
			Troops = context.troops,
			LeadTroop = hero,
			SourceName = Army.GetRandomName()
		});
		request.SetDeferredHandler((ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback)Delegate.Combine(request.GetDeferredHandler(), new ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback(context.OnTempleReinforceResponse)));
		this.CloseDialog();
	}

	/// <summary>
	/// Same pattern as ReinforceTempleFromCity, with a different request type and the gather
	/// context.
	/// </summary>
	private void GatherResourceFromCity()
	{
		ScoutTroopsContext context = new ScoutTroopsContext();
		context.owner = this;
		TroopDeployDialog.ShowRouteMarkers(Player.Current.MainCity.MapLocation, this.targetAttackable.CenterMapLocation);
		Troop hero = this.SplitHeroTroop(this.selectedTroops, out context.troops);
		ServerRequest<TroopTransferRequest, ArmyBattleResponse> request = new GenericRequestHandler().WithRequest(new TroopTransferRequest
		{
			Message = this.targetAttackable.Continent.Id,
			SourceCityId = this.targetAttackable.X,
			TargetCityId = this.targetAttackable.Y,
			Troops = context.troops,
			LeadTroop = hero,
			SourceName = Army.GetRandomName()
		});
		request.SetDeferredHandler((ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback)Delegate.Combine(request.GetDeferredHandler(), new ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback(context.OnGatherResponse)));
		this.CloseDialog();
	}

	/// <summary>
	/// Y is 1 when repatriate is set. The reinforce context handles the reply itself and shows a
	/// message on success.
	/// </summary>
	private void ReinforceCellFromCity()
	{
		ReinforceContext context = new ReinforceContext();
		context.owner = this;
		TroopDeployDialog.ShowRouteMarkers(Player.Current.MainCity.MapLocation, this.targetAttackable.CenterMapLocation);
		Troop hero = this.SplitHeroTroop(this.selectedTroops, out context.troopsToSend);
		ServerRequest<TroopTransferRequest, ArmyBattleResponse> request = new CellDetailRequest().WithRequest(new TroopTransferRequest
		{
			Message = this.targetAttackable.Continent.Id,
			SourceCityId = this.targetAttackable.X,
			TargetCityId = this.targetAttackable.Y,
			Troops = context.troopsToSend,
			LeadTroop = hero,
			SourceName = Army.GetRandomName(),
			Y = (this.repatriate ? 1 : 0)
		});
		request.SetDeferredHandler((ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback)Delegate.Combine(request.GetDeferredHandler(), new ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback(context.OnReinforceResponse)));
		this.CloseDialog();
	}

	/// <summary>
	/// No troop list is sent for an army; the request names the army by its id.
	/// </summary>
	private void AttackCellWithArmy()
	{
		TroopDeployDialog.SendArmyMarch(this.targetArmy, this.targetAttackable, this._requiredGold, false);
		this.CloseDialog();
	}

	/// <summary>
	/// routeStart is taken from the army's displayed location when the march is sent, and the reply
	/// hides the markers at that same stored point.
	/// </summary>
	private static void SendArmyMarch(Army army, MapCell targetCell, int requiredGold, bool isAttack)
	{
		ArmyMoveContext context = new ArmyMoveContext();
		context.targetMapCell = targetCell;
		context.goldCost = requiredGold;
		context.isAttack = isAttack;
		context.army = army;
		context.routeStart = context.army.CurrentDisplayLocation;
		TroopDeployDialog.ShowRouteMarkers(context.routeStart, context.targetMapCell.CenterMapLocation);
		GuildQueryRequest request = new GuildQueryRequest();
		TroopTransferRequest transfer = new TroopTransferRequest();
		transfer.TargetName = context.army.ArmyID;
		transfer.Message = context.targetMapCell.Continent.Id;
		transfer.SourceCityId = context.targetMapCell.X;
		transfer.TargetCityId = context.targetMapCell.Y;
		transfer.Y = (context.isAttack ? 2 : 0);
		request.WithRequest(transfer).SetDeferredHandler(new ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback(context.OnMarchResponse));
	}

	/// <summary>
	/// The army is identified only by its id in TargetName, and the route start is stored so the
	/// reply can hide the same markers.
	/// </summary>
	private void ReinforceTempleWithArmy()
	{
		ScoutContext context = new ScoutContext();
		context.owner = this;
		context.routeStart = this.targetArmy.CurrentDisplayLocation;
		TroopDeployDialog.ShowRouteMarkers(context.routeStart, this.targetAttackable.CenterMapLocation);
		new SyncRequest().WithRequest(new TroopTransferRequest
		{
			TargetName = this.targetArmy.ArmyID,
			Message = this.targetAttackable.Continent.Id,
			SourceCityId = this.targetAttackable.X,
			TargetCityId = this.targetAttackable.Y
		}).SetDeferredHandler(new ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback(context.OnTempleReinforceResponse));
		this.CloseDialog();
	}

	/// <summary>
	/// Same pattern as ReinforceTempleWithArmy, with a gather request and context.
	/// </summary>
	private void GatherResourceWithArmy()
	{
		ScoutArmyContext context = new ScoutArmyContext();
		context.owner = this;
		context.routeStart = this.targetArmy.CurrentDisplayLocation;
		TroopDeployDialog.ShowRouteMarkers(context.routeStart, this.targetAttackable.CenterMapLocation);
		new GuildQueryRequest2().WithRequest(new TroopTransferRequest
		{
			TargetName = this.targetArmy.ArmyID,
			Message = this.targetAttackable.Continent.Id,
			SourceCityId = this.targetAttackable.X,
			TargetCityId = this.targetAttackable.Y
		}).SetDeferredHandler(new ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback(context.OnGatherResponse));
		this.CloseDialog();
	}

	/// <summary>
	/// Y is 1 when repatriate is set, and the context handler is combined with the request's
	/// existing handler.
	/// </summary>
	private void ReinforceCellWithArmy()
	{
		SiegeContext context = new SiegeContext();
		context.owner = this;
		context.routeStart = this.targetArmy.CurrentDisplayLocation;
		TroopDeployDialog.ShowRouteMarkers(context.routeStart, this.targetAttackable.CenterMapLocation);
		ServerRequest<TroopTransferRequest, ArmyBattleResponse> request = new GetMapCellGiftProtocol().WithRequest(new TroopTransferRequest
		{
			Message = this.targetAttackable.Continent.Id,
			SourceCityId = this.targetAttackable.X,
			TargetCityId = this.targetAttackable.Y,
			TargetName = this.targetArmy.ArmyID,
			Y = (this.repatriate ? 1 : 0)
		});
		request.SetDeferredHandler((ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback)Delegate.Combine(request.GetDeferredHandler(), new ServerRequest<TroopTransferRequest, ArmyBattleResponse>.ResponseCallback(context.OnReinforceResponse)));
		this.CloseDialog();
	}

	/// <summary>
	/// The grid has max(1, ceil(count / 6)) rows of 6 slots. For example, 7 selected troops give 2
	/// rows and 12 slots, and 0 give 1 row of 6 empty slots. Slots are created or disposed from the
	/// end of the list until the count matches.
	/// </summary>
	private void RefreshTroopGrid()
	{
		int num = (int)Math.Max(1.0, Math.Ceiling((double)this.selectedTroops.Count / 6.0));
		while (this._troopItems.Count < num * 6)
		{
			TroopItemControl itemBox = new TroopItemControl(this._scrollParent, Player.Current);
			itemBox.ShowBadge = false;
			itemBox.GetBackground().width = 160;
			itemBox.GetBackground().height = 160;
			itemBox.AddClickListener(new EventHandler(this.OnTroopItemClicked));
			this._troopItems.Add(itemBox);
		}
		while (this._troopItems.Count > num * 6)
		{
			TroopItemControl itemBox2 = this._troopItems[this._troopItems.Count - 1];
			itemBox2.RemoveClickListener(new EventHandler(this.OnTroopItemClicked));
			itemBox2.Dispose();
			this._troopItems.RemoveAt(this._troopItems.Count - 1);
		}
		for (int i = 0; i < this._troopItems.Count; i++)
		{
			TroopItemControl itemBox3 = this._troopItems[i];
			Troop setItem;
			if (i < this.selectedTroops.Count)
			{
				setItem = this.selectedTroops[i];
			}
			else
			{
				setItem = null;
			}
			itemBox3.Troop = setItem;
			// Slot i is placed at x = -450 + 180 * (i % 6) and y = -180 * (i / 6), so slot 7 sits
			// at (-270, -180).
			this._troopItems[i].UIObject.transform.localPosition = new Vector3((float)(-450 + 180 * (i % 6)), (float)(-180 * (i / 6)), 0f);
			// A hero is shown in slot 0 by swapping the displayed troops only; the order of the
			// selected list does not change.
			if (i < this.selectedTroops.Count && this.IsHero(this.selectedTroops[i]) && i > 0)
			{
				Troop item = this._troopItems[i].Troop;
				this._troopItems[i].Troop = this._troopItems[0].Troop;
				this._troopItems[0].Troop = item;
			}
		}
		// The height is 180 * (rows + 2), and 130 more when the temple counter is visible: 2 rows
		// give 720, or 850 in defense mode.
		this._troopSizeInternal.height = (this._troopSizeContainer.height = 180 * (num + 2));
		if (this._troopSizeExternal.gameObject.activeSelf)
		{
			this._troopSizeInternal.height += 130;
			this.UpdateTempleCounter();
		}
		if (this._troopSizeQuantity.gameObject.activeSelf)
		{
			this.UpdatePresetButtons();
		}
		// The dialog's y position is -screenHeight / 2 + 280 + height / 2. A 1080 screen with
		// height 720 gives 100.
		this.DialogObject.transform.localPosition = new Vector3(0f, AppEnvironment.GetManualScreenSize().y / -2f + 280f + this._troopSizeInternal.height / 2, this.DialogObject.transform.localPosition.z);
		WidgetLayoutHelper.ResetAnchors(this.DialogObject);
	}

	/// <summary>
	/// The troop-select button is grayed out while nothing is selected.
	/// </summary>
	private void UpdatePresetButtons()
	{
		this.SetPresetSprite(0, MineriaExtensions.GetChild<UISprite>(this.DialogObject, new object[]
		{
			StringTable.igx(-474667377),
			StringTable.igx(-474667102)
		}));
		this.SetPresetSprite(1, MineriaExtensions.GetChild<UISprite>(this.DialogObject, new object[]
		{
			StringTable.igx(-474667377),
			StringTable.igx(-474667076)
		}));
		this.SetPresetSprite(2, MineriaExtensions.GetChild<UISprite>(this.DialogObject, new object[]
		{
			StringTable.igx(-474667377),
			StringTable.igx(-474667122)
		}));
		MineriaExtensions.Grayscale(MineriaExtensions.GetChild(this.DialogObject, new object[]
		{
			StringTable.igx(-474667377),
			StringTable.igx(-474657013)
		}), this.selectedTroops.Count == 0);
	}

	/// <summary>
	/// An empty preset slot gets one sprite at 110x100; a saved preset gets another at 116x106.
	/// </summary>
	private void SetPresetSprite(int index, UISprite sprite)
	{
		Troop[] array = Player.Current.GetTroops(index);
		if (array == null)
		{
			sprite.spriteName = StringTable.igx(-474666833);
			sprite.width = 110;
			sprite.height = 100;
		}
		else
		{
			sprite.spriteName = StringTable.igx(-474637241);
			sprite.width = 116;
			sprite.height = 106;
		}
	}

	/// <summary>
	/// The total is the temple's current count plus the selected units, shown against the cap. With
	/// 3200 present plus 1000 selected and a cap of 5000, the slider reads 0.84. The foreground
	/// sprite switches once the total reaches the cap.
	/// </summary>
	private void UpdateTempleCounter()
	{
		if (this._troopSizeExternal.gameObject.activeSelf)
		{
			long num = this._realCellTroopCount + Troop.CalculateUnitCount(this.selectedTroops);
			MineriaExtensions.GetChild<UILabel>(this._troopSizeExternal, new object[]
			{
				StringTable.igx(-474624496),
				StringTable.igx(-474636078)
			}).text = string.Format(StringTable.igx(-474635017), num, this.targetAttackable.Info.TempleTroopCap);
			MineriaExtensions.GetChild<UISlider>(this._troopSizeExternal, new object[]
			{
				StringTable.igx(-474624496)
			}).value = (float)num / (float)this.targetAttackable.Info.TempleTroopCap;
			UISprite foreground = MineriaExtensions.GetChild<UISprite>(this._troopSizeExternal, new object[]
			{
				StringTable.igx(-474624496),
				StringTable.igx(-474635790)
			});
			foreground.spriteName = ((num < this.targetAttackable.Info.TempleTroopCap) ? StringTable.igx(-474652383) : StringTable.igx(-474635821));
		}
	}

	/// <summary>
	/// Clicking a selected slot moves one unit back to the available list, or up to 10 if it was
	/// held longer than a second, but never more than the slot holds. Holding a slot of 4 moves 4.
	/// This works only for a city source.
	/// </summary>
	private void OnTroopItemClicked(object item, EventArgs ev)
	{
		TroopItemControl itemBox = item as TroopItemControl;
		PressAndHold component = itemBox.UIObject.GetComponent<PressAndHold>();
		if (itemBox != null && itemBox.Troop != null && itemBox.Troop.Amount > 0L && this.targetFriendly != null)
		{
			long num = Math.Min(1L, itemBox.Troop.Amount);
			if (component.TimeElapsed > 1f)
			{
				num = Math.Min(10L, itemBox.Troop.Amount);
			}
			if (component.IsHolding)
			{
				// While the slot is held, the preset dialog selects the button for that troop
				// type.
				this._presetDialog.SelectButtonByType(itemBox.Troop.Type);
			}
			Troop addItem = new Troop
			{
				Type = itemBox.Troop.Type,
				Amount = num,
				Level = itemBox.Troop.Level
			};
			Troop.AddTroop(this.unselectedTroops, addItem);
			Troop.RemoveTroop(this.selectedTroops, addItem, true);
		}
	}

	private void OnSelectedTroopsChanged(object sender, CollectionChangedEventArgs ev)
	{
		this.RefreshTroopGrid();
	}

	/// <summary>
	/// A change to a troop's property, such as its amount, does not change the slot count, so only
	/// the counters are refreshed.
	/// </summary>
	private void OnSelectedTroopPropertyChanged(object sender, PropertyChangedEventArgs ev)
	{
		this.UpdateTempleCounter();
		this.UpdateResourceWeightTexts();
	}

	/// <summary>
	/// Passes the prefab name and the four target arguments to CreateDialog.
	/// </summary>
	public static TroopDeployDialog OpenDialog(MapCell targetAttackable, object targetFriendlyOrArmy, bool attackFromInternal, bool repatriate)
	{
		return UIDialog.CreateDialog<TroopDeployDialog>(GameViewHelper.GetRootObject(), StringTable.igx(-474666829), targetAttackable, targetFriendlyOrArmy, attackFromInternal, repatriate);
	}

	/// <summary>
	/// The reply can arrive after this dialog has closed, hence the IsDisposed check. The
	/// response's Timestamp field is stored as the temple's current troop count and the counter is
	/// redrawn.
	/// </summary>
	private void HandleRetrieveTempleTroopSlotSuccess(MapCellResponse2 response, ManagedSocket socket)
	{
		if (BaseResponse.SUCCESS(response) && !this.IsDisposed)
		{
			MineriaExtensions.GetChild(this._troopSizeExternal, new object[]
			{
				StringTable.igx(-474639669)
			}).SetActive(false);
			this._realCellTroopCount = response.Timestamp;
			this.UpdateTempleCounter();
		}
	}

	/// <summary>
	/// Runs on a later update, hence the IsDisposed check. The preset dialog is given both lists
	/// and changes them directly.
	/// </summary>
	private void UpdatePresets()
	{
		if (!this.IsDisposed)
		{
			this._presetDialog = TroopRecruitDialog.Show(this.targetFriendly, this.unselectedTroops, this.selectedTroops, GameSettings2.Current.MonthlyCycles, this._lightDismissLayer);
			if (this.IsDefenseMode())
			{
				this._presetDialog.SetTroopSource(this);
			}
		}
	}

	private void ToggleAutoSelect(GameObject sender)
	{
		if (this.targetFriendly != null)
		{
			// _autoSelectFills acts as the auto-select toggle state. True means the next click
			// fills the selection; false means the next click empties it back into the available
			// list. It is flipped after each click.
			if (this._autoSelectFills)
			{
				// Zero-amount counters are built at the same indices as the available list; they
				// record how many of each entry to move.
				List<Troop> list = new List<Troop>();
				for (int i = 0; i < this.unselectedTroops.Count; i++)
				{
					list.Add(new Troop
					{
						Type = this.unselectedTroops[i].Type,
						Level = this.unselectedTroops[i].Level
					});
				}
				// num is the space budget: the smaller of the total available space and the
				// friendly city's maximum army size minus the space already selected. num2 is a
				// unit budget, limited in defense mode by the remaining temple capacity.
				long num = Math.Min(Troop.CalculateUnitSpace(this.unselectedTroops, Player.Current), this.targetFriendly.MaxArmySize - Troop.CalculateUnitSpace(this.selectedTroops, Player.Current));
				long num2 = num;
				if (this.IsDefenseMode())
				{
					num2 = Math.Min(num2, this.targetAttackable.Info.TempleTroopCap - this._realCellTroopCount - Troop.CalculateUnitCount(this.selectedTroops));
				}
				bool flag = true;
				// Works round-robin: each pass adds one unit of every type that has stock left and
				// fits the remaining space, and stops after a pass that adds nothing. With space
				// 10, type A of space 1 and type B of space 3, each with 5 in stock, it ends with
				// A 4 and B 2, using all 10.
				while (num > 0L && num2 > 0L && flag)
				{
					flag = false;
					for (int j = 0; j < this.unselectedTroops.Count && num > 0L && num2 > 0L; j++)
					{
						if (this.unselectedTroops[j].Amount - list[j].Amount > 0L)
						{
							// Unit space is read from the level-0 unit data of each type.
							UnitData troopInfo = Player.Current.GetTile(this.unselectedTroops[j].Type, 0);
							if (num >= troopInfo.UnitSpace)
							{
								num -= troopInfo.UnitSpace;
								num2 -= 1L;
								list[j].Amount += 1L;
								flag = true;
							}
						}
					}
				}
				for (int k = 0; k < list.Count; k++)
				{
					if (list[k].Amount > 0L)
					{
						// Available amounts are reduced in place, so entries that reach 0 stay in
						// the available list.
						this.unselectedTroops[k].Amount -= list[k].Amount;
						Troop.AddTroop(this.selectedTroops, list[k]);
					}
				}
				MineriaExtensions.GetChild<UILabel>(this.DialogObject, new object[]
				{
					StringTable.igx(-474640753),
					StringTable.igx(-474624785)
				}).text = Localization.Get(StringTable.igx(-474660570));
			}
			else
			{
				for (int l = 0; l < this.selectedTroops.Count; l++)
				{
					Troop.AddTroop(this.unselectedTroops, this.selectedTroops[l]);
				}
				this.selectedTroops.Clear();
				MineriaExtensions.GetChild<UILabel>(this.DialogObject, new object[]
				{
					StringTable.igx(-474640753),
					StringTable.igx(-474624785)
				}).text = Localization.Get(StringTable.igx(-474660606));
			}
			this._autoSelectFills = !this._autoSelectFills;
		}
	}

	/// <summary>
	/// Opens the picker in a 220x100 rect centered on the button's screen point divided by the
	/// manual scale. Closing the picker rebuilds the grid.
	/// </summary>
	private void ShowTroopSelect(GameObject sender)
	{
		if (this.selectedTroops.Count > 0)
		{
			Vector3 vector = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(sender.transform.position) / AppEnvironment.GetManualScale();
			TroopSelectDialog.ShowDialog(new Rect(vector.x - 110f, vector.y - 50f, 220f, 100f), this.selectedTroops.ToArray()).OnDialogClosed += new UIDialog.OnDialogClosedHandler(this.OnTroopSelectClosed);
		}
	}

	private void OnFirstPresetClicked(GameObject sender)
	{
		this.ApplyPreset(0);
	}

	private void OnSecondPresetClicked(GameObject sender)
	{
		this.ApplyPreset(1);
	}

	private void OnThirdPresetClicked(GameObject sender)
	{
		this.ApplyPreset(2);
	}

	private void OnConfirmClicked(GameObject sender)
	{
		this.ConfirmDeployment();
	}

	private static void ShowTempleWarning()
	{
		MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474666860)));
	}

	/// <summary>
	/// Buys exactly the shortfall, passed as the third amount, then retries. If gold is still
	/// short, the retry opens the shortage dialog again.
	/// </summary>
	private void OnGoldPurchased()
	{
		Player.Current.MainCity.BuyResource(Player.Current, 0L, 0L, this._requiredGold - Player.Current.MainCity.GoldAvailable);
		this.ConfirmDeployment();
	}

	private void OnTroopSelectClosed(UIDialog dialog)
	{
		this.RefreshTroopGrid();
	}

	/// <summary>
	/// Slot controls in grid order; the count is always a multiple of 6.
	/// </summary>
	private List<TroopItemControl> _troopItems;

	private GameObject _scrollParent;

	private UISprite _troopSizeInternal;

	/// <summary>
	/// Set only for a city source, by UpdatePresets, and closed when this dialog is destroyed.
	/// </summary>
	private TroopRecruitDialog _presetDialog;

	private UIWidget _troopSizeContainer;

	private UIWidget _troopSizeExternal;

	private UIWidget _troopSizeQuantity;

	/// <summary>
	/// This label and _goldLoad are assigned only for a city source; otherwise they stay null.
	/// </summary>
	private UILabel _resourceLoad;

	private UILabel _goldLoad;

	private GameObject _troopSizeAdjusting;

	private bool attackFromInternal;

	private bool repatriate;

	private CityBase targetFriendly;

	private Army targetArmy;

	private MapCell targetAttackable;

	/// <summary>
	/// Set once during initialization. Confirmation compares it with the city's gold, and
	/// successful replies subtract it from that gold.
	/// </summary>
	private int _requiredGold;

	/// <summary>
	/// The temple's current troop count from the server, or 0 until that reply arrives.
	/// </summary>
	private long _realCellTroopCount;

	private bool _autoSelectFills;

	/// <summary>
	/// Troops chosen for the march; changes to it drive RefreshTroopGrid and the counters.
	/// </summary>
	private ObservableList<Troop> selectedTroops;

	/// <summary>
	/// Troops still available to choose, cloned from the source city.
	/// </summary>
	private ObservableList<Troop> unselectedTroops;

	private sealed partial class ArmyMoveContext
	{
		/// <summary>
		/// Holds the army march data so the static reply handler needs no dialog reference.
		/// routeStart is the army's position when the march was sent.
		/// </summary>
		internal Vector2 routeStart;

		internal MapCell targetMapCell;

		internal int goldCost;

		internal bool isAttack;

		internal Army army;

		/// <summary>
		/// Passes no troops or city, so only the markers, army, report and gold are updated.
		/// </summary>
		internal void OnMarchResponse(ArmyBattleResponse response, ManagedSocket socket)
		{
			TroopDeployDialog.ApplyMarchResponse(response, this.routeStart, this.targetMapCell, this.goldCost, null, null);
		}
	}

	private sealed class ReinforceContext
	{
		/// <summary>
		/// The troops sent from the city, which are removed from its list after a successful reply.
		/// </summary>
		internal Troop[] troopsToSend;

		internal TroopDeployDialog owner;

		/// <summary>
		/// Does the success work itself instead of calling ApplyMarchResponse, and also shows a
		/// message. It reads the gold cost, target and city from the closed dialog when the reply
		/// arrives.
		/// </summary>
		internal void OnReinforceResponse(ArmyBattleResponse response, ManagedSocket socket)
		{
			TroopDeployDialog.HideRouteMarkers(Player.Current.MainCity.MapLocation, this.owner.targetAttackable.CenterMapLocation);
			if (response.Error == null)
			{
				MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474629357)));
				ContinentManager.Instance.UpdateArmy(response.ArmyData);
				Player.Current.Report.AddOrUpdateArmy(response.ArmyData);
				Player.Current.MainCity.Gold -= this.owner._requiredGold;
				for (int i = 0; i < this.troopsToSend.Length; i++)
				{
					Troop.RemoveTroop(this.owner.targetFriendly.troops, this.troopsToSend[i], true);
				}
			}
		}
	}

	private sealed partial class AttackContext
	{
		internal MapCell targetCell;

		internal int goldCost;

		internal Troop[] troops;

		/// <summary>
		/// The source city whose troop list loses the sent troops after a successful reply.
		/// </summary>
		internal CityBase garrison;

		internal bool isAttack;

		internal Troop heroTroop;

		/// <summary>
		/// Recomputes the route start from the main city's location, which matches the point used
		/// when the markers were shown.
		/// </summary>
		internal void OnMarchResponse(ArmyBattleResponse response, ManagedSocket socket)
		{
			TroopDeployDialog.ApplyMarchResponse(response, Player.Current.MainCity.MapLocation, this.targetCell, this.goldCost, this.troops, this.garrison);
		}
	}

	private sealed partial class ScoutArmyContext
	{
		internal Vector2 routeStart;

		internal TroopDeployDialog owner;

		/// <summary>
		/// Passes no troops or city, since an army march takes nothing from a city.
		/// </summary>
		internal void OnGatherResponse(ArmyBattleResponse response, ManagedSocket socket)
		{
			TroopDeployDialog.ApplyMarchResponse(response, this.routeStart, this.owner.targetAttackable, this.owner._requiredGold, null, null);
		}
	}

	private sealed partial class ScoutContext
	{
		internal Vector2 routeStart;

		internal TroopDeployDialog owner;

		/// <summary>
		/// Hides the markers at the stored army start point and reads the target and gold cost from
		/// the owning dialog.
		/// </summary>
		internal void OnTempleReinforceResponse(ArmyBattleResponse response, ManagedSocket socket)
		{
			TroopDeployDialog.ApplyMarchResponse(response, this.routeStart, this.owner.targetAttackable, this.owner._requiredGold, null, null);
		}
	}

	private sealed partial class ScoutTroopsContext
	{
		internal Troop[] troops;

		internal TroopDeployDialog owner;

		/// <summary>
		/// The sent troops are removed from the owning dialog's source city on success.
		/// </summary>
		internal void OnGatherResponse(ArmyBattleResponse response, ManagedSocket socket)
		{
			TroopDeployDialog.ApplyMarchResponse(response, Player.Current.MainCity.MapLocation, this.owner.targetAttackable, this.owner._requiredGold, this.troops, this.owner.targetFriendly);
		}
	}

	private sealed partial class AttackTroopsContext
	{
		internal Troop[] troops;

		internal TroopDeployDialog owner;

		/// <summary>
		/// Same as ScoutTroopsContext.OnGatherResponse, but used for the temple-reinforce request.
		/// </summary>
		internal void OnTempleReinforceResponse(ArmyBattleResponse response, ManagedSocket socket)
		{
			TroopDeployDialog.ApplyMarchResponse(response, Player.Current.MainCity.MapLocation, this.owner.targetAttackable, this.owner._requiredGold, this.troops, this.owner.targetFriendly);
		}
	}

	private sealed partial class SiegeContext
	{
		internal Vector2 routeStart;

		internal TroopDeployDialog owner;

		/// <summary>
		/// Uses the army start point stored when the reinforce request was sent; no troops or city
		/// are passed.
		/// </summary>
		internal void OnReinforceResponse(ArmyBattleResponse response, ManagedSocket socket)
		{
			TroopDeployDialog.ApplyMarchResponse(response, this.routeStart, this.owner.targetAttackable, this.owner._requiredGold, null, null);
		}
	}
}
