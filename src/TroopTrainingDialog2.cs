public sealed partial class TroopTrainingDialog2 : Mineria.GUI.UIDialog, IUpdatable
{
    public TroopTrainingDialog2()
    {
    }

    /// <summary>
    /// Setting the flag also rewrites the auto-fill button caption, so the caption always follows
    /// the flag.
    /// </summary>
    private bool AutoFillActive
    {
        get
        {
            return _autoFillActive;
        }
        set
        {
            _autoFillActive = value;
            var label = MineriaExtensions.GetChild<UILabel>(DialogObject, new object[]
            {
                StringTable.igx(-474660527),
                StringTable.igx(-474624785)
            });
            label.text = Localization.Get(_autoFillActive ? StringTable.igx(-474660570) : StringTable.igx(-474660606));
        }
    }

    private Mineria.GUI.UIDialog PopupDialog
    {
        get
        {
            return _popupDialog;
        }
        // Assigning a new popup first closes the one already open. Assigning null, as
        // _DestroyDialog does, simply closes it.
        set
        {
            if (_popupDialog != null)
            {
                _popupDialog.CloseDialog();
            }

            _popupDialog = value;
        }
    }

    /// <summary>
    /// Runs on the once-per-second update stage. It refreshes training progress only while the
    /// dialog is alive, the building's troop boost is active and troops are in training. Otherwise
    /// it unregisters itself, so it stops after the first tick where any of those fails.
    /// </summary>
    public void OnUpdate()
    {
        var now = ServerClock.GetServerNow();
        if (!this.IsDisposed && _building != null && _building.IsTroopBoostActive(now) && _building.TotalTroopsInTraining > 0)
        {
            _building.RefreshTraining(now);
            return;
        }

        Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
    }

    /// <summary>
    /// Wires the dialog to one city and building, finds every widget, and builds one of two
    /// layouts. A training layout is used when troops are already in training, a train layout
    /// otherwise. It must run before any handler, since every handler reads the fields set here.
    /// </summary>
    protected void _InitializeDialog(CityBase city, Building building)
    {
        _backgroundMode = Mineria.GUI.UIDialog.BackgroundMode.LightDismiss;
        _city = city;
        _building = building;
        _building.PropertyChanged += OnBuildingPropertyChanged;
        // During training the selection is the building's own Troops list, so the cancel handlers
        // act on the queued troops. Otherwise the selection starts as a new empty list.
        if (_building.TotalTroopsInTraining > 0)
        {
            _selectedTroops = _building.Troops;
        }
        else
        {
            _selectedTroops = new Mineria.Data.ObservableList<SH.Model.Troop>(StringTable.igx(-474660375), false, true);
        }

        _selectedTroops.CollectionChanged += OnSelectedTroopsCollectionChanged;
        _selectedTroops.PropertyChanged += OnSelectedTroopsPropertyChanged;
        _availableTroops = new Mineria.Data.ObservableList<SH.Model.Troop>(StringTable.igx(-474660358), false, true);
        // The pool to pick from is a copy of the city's woundedTroops, so moving troops between
        // the pool and the selection does not touch the city's list.
        _availableTroops.AddRange(SH.Model.Troop.CopyTroops(_city.woundedTroops));
        _progressSlider = MineriaExtensions.GetChild<Mineria.GUI.UISmoothSlider>(DialogObject, StringTable.igx(-474660364));
        _timeLabel = MineriaExtensions.GetChild<UILabel>(DialogObject, new object[]
        {
            StringTable.igx(-474660364),
            StringTable.igx(-474622543)
        });
        _energyPanel = MineriaExtensions.GetChild(DialogObject, StringTable.igx(-474660385));
        _energyLabel = MineriaExtensions.GetChild<UILabel>(_energyPanel, StringTable.igx(-474648826));
        _capacityLabel = MineriaExtensions.GetChild<UILabel>(DialogObject, new object[]
        {
            StringTable.igx(-474660435),
            StringTable.igx(-474648826)
        });
        _capacitySlider = MineriaExtensions.GetChild<UISlider>(DialogObject, StringTable.igx(-474660435));
        _capacityBar = _capacitySlider.foregroundWidget as UISprite;
        _crystalLabel = MineriaExtensions.GetChild<UILabel>(DialogObject, new object[]
        {
            StringTable.igx(-474654220),
            StringTable.igx(-474627738),
            StringTable.igx(-474636078)
        });
        _mithrilLabel = MineriaExtensions.GetChild<UILabel>(DialogObject, new object[]
        {
            StringTable.igx(-474654220),
            StringTable.igx(-474627762),
            StringTable.igx(-474636078)
        });
        _goldLabel = MineriaExtensions.GetChild<UILabel>(DialogObject, new object[]
        {
            StringTable.igx(-474654220),
            StringTable.igx(-474627752),
            StringTable.igx(-474636078)
        });
        _trainButton = MineriaExtensions.GetChild<UISprite>(DialogObject, StringTable.igx(-474660431));
        _speedUpButton = MineriaExtensions.GetChild<UISprite>(DialogObject, StringTable.igx(-474660476));
        _instantButton = MineriaExtensions.GetChild<UISprite>(DialogObject, StringTable.igx(-474660247));
        // The duration label sits on the train button when idle and on the speed-up button during
        // training, matching the panel that is shown.
        _durationLabel = _building.TotalTroopsInTraining == 0
            ? MineriaExtensions.GetChild<UILabel>(_trainButton, new object[] { StringTable.igx(-474660227) })
            : MineriaExtensions.GetChild<UILabel>(_speedUpButton, new object[] { StringTable.igx(-474660227) });
        _instantPriceLabel = MineriaExtensions.GetChild<UILabel>(_instantButton, new object[] { StringTable.igx(-474638029) });
        // Exactly five slots exist. RefreshSlots later disables any slot at or past the building's
        // Info.UpdatedAt.
        _troopSlots = new TroopSlot[5];
        _troopSlots[0] = new TroopSlot(MineriaExtensions.GetChild(DialogObject, StringTable.igx(-474660287)), _city);
        _troopSlots[1] = new TroopSlot(MineriaExtensions.GetChild(DialogObject, StringTable.igx(-474660319)), _city);
        _troopSlots[2] = new TroopSlot(MineriaExtensions.GetChild(DialogObject, StringTable.igx(-474660351)), _city);
        _troopSlots[3] = new TroopSlot(MineriaExtensions.GetChild(DialogObject, StringTable.igx(-474660127)), _city);
        _troopSlots[4] = new TroopSlot(MineriaExtensions.GetChild(DialogObject, StringTable.igx(-474660159)), _city);
        for (var i = 0; i < _troopSlots.Length; i++)
        {
            _troopSlots[i].AddSelectedHandler(OnTroopSlotSelected);
            // Slots start in the selected state only for building type 17.
            _troopSlots[i].SetIsSelected(_building.BuildingType == 17);
        }

        if (_building.TotalTroopsInTraining > 0)
        {
            MineriaExtensions.GetChild(DialogObject, StringTable.igx(-474660191)).SetActive(false);
            var trainingPanel = MineriaExtensions.GetChild(DialogObject, StringTable.igx(-474660217));
            trainingPanel.SetActive(true);
            MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(trainingPanel, StringTable.igx(-474660476))).onClick = OnSpeedUpClicked;
            MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(trainingPanel, StringTable.igx(-474659996))).onClick = OnCancelClicked;
            var buildingType = _building.BuildingType;
            // The per-second refresh is registered only for building types 7 and 8 while their
            // troop boost is active. OnUpdate removes it again.
            if ((buildingType == 7 || buildingType == 8) && _building.IsTroopBoostActive(ServerClock.GetServerNow()))
            {
                Mineria.Utils.UpdateManager.RegisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
            }
        }
        else
        {
            MineriaExtensions.GetChild(DialogObject, StringTable.igx(-474660217)).SetActive(false);
            var trainPanel = MineriaExtensions.GetChild(DialogObject, StringTable.igx(-474660191));
            trainPanel.SetActive(true);
            // Building type 17 gets the auto-fill button and moves the instant button to x -58.
            // Other types hide auto-fill and move it to x -280.
            if (_building.BuildingType == 17)
            {
                var autoFillButton = MineriaExtensions.GetChild(trainPanel, StringTable.igx(-474660527));
                autoFillButton.SetActive(true);
                _instantButton.transform.localPosition = new UnityEngine.Vector3(-58f, 6f, 0f);
                AutoFillActive = false;
                // With an empty pool, the auto-fill button is greyed and only shows a message. The
                // static handler is created once and reused by later dialogs.
                if (SH.Model.Troop.CalculateUnitCount(_availableTroops) == 0)
                {
                    autoFillButton.GetComponent<UISprite>().spriteName = StringTable.igx(-474624883);
                    var listener = MineriaExtensions.GetEventListener(autoFillButton);
                    if (_noTrapsClickHandler == null)
                    {
                        _noTrapsClickHandler = OnNoTrapsClicked;
                    }

                    listener.onClick = _noTrapsClickHandler;
                }
                else
                {
                    MineriaExtensions.GetEventListener(autoFillButton).onClick = OnAutoFillClicked;
                }
            }
            else
            {
                MineriaExtensions.GetChild(trainPanel, StringTable.igx(-474660527)).SetActive(false);
                _instantButton.transform.localPosition = new UnityEngine.Vector3(-280f, 6f, 0f);
            }

            var trainButton = MineriaExtensions.GetChild(trainPanel, StringTable.igx(-474660431));
            MineriaExtensions.GetEventListener(trainButton).onClick = OnTrainClicked;
            // The train button caption key depends on building type, with the same pair of keys
            // RefreshSlots uses for the title label.
            MineriaExtensions.GetChild<UILocalize>(trainButton, StringTable.igx(-474624785)).key = _building.BuildingType == 17
                ? StringTable.igx(-474660024)
                : StringTable.igx(-474660002);
            MineriaExtensions.GetEventListener(MineriaExtensions.GetChild(trainPanel, StringTable.igx(-474660247))).onClick = OnInstantClicked;
        }

        RefreshSlots();
        // Pins the dialog's y at 688 above the bottom edge. On a 1080-high screen, -540 + 560 +
        // 128 gives y 148.
        DialogObject.transform.localPosition = new UnityEngine.Vector3(0.0f,
            (AppEnvironment.GetManualScreenSize().y / -2f) + 560f + 128f, DialogObject.transform.localPosition.z);
        if (_building.TotalTroopsInTraining != 0)
        {
            return;
        }

        // With nothing in training, the troop picker is opened through a queued call rather than
        // inline.
        Mineria.Utils.UpdateManager.BeginInvoke(new System.Action(OpenTroopPicker));
    }

    /// <summary>
    /// Reopen runs through UpdateManager.BeginInvoke instead of directly. Its IsDisposed check
    /// covers a dialog closed before the queued call runs.
    /// </summary>
    private void ScheduleReopen()
    {
        Mineria.Utils.UpdateManager.BeginInvoke(new System.Action(Reopen));
    }

    private void OnInstantClicked(UnityEngine.GameObject target)
    {
        if (_building == null)
        {
            return;
        }

        // Instant finish is offered only when the selection's cost has positive Tokens. The
        // catalog turns that amount into the price shown before FinishImmediately runs on dismiss.
        var cost = _building.CalculateTroopCost(_selectedTroops);
        if (cost.Tokens <= 0)
        {
            return;
        }

        var price = ItemCatalog.Current.GetPrice(cost.Tokens);
        MessageDialog.CreateMessageWithLabel(Localization.Get(StringTable.igx(-474654838)),
            Localization.Get(StringTable.igx(-474654831)), StringTable.igx(-474654593), price).AddDismissListener(new System.Action(FinishImmediately));
    }

    private void OnSpeedUpClicked(UnityEngine.GameObject target)
    {
        if (_building == null)
        {
            return;
        }

        // Converts the button's world position to screen units divided by the manual scale. The
        // popup rect is then screen-wide, starts half a screen left of the button and sits 10
        // units below it. With a 1920-wide screen and the button at x 1500, the rect starts at x
        // 540 and is 120 high.
        var screenPoint = UICamera.current.GetComponent<UnityEngine.Camera>().WorldToScreenPoint(target.transform.position) /
                          AppEnvironment.GetManualScale();
        var screenSize = AppEnvironment.GetManualScreenSize();
        // The popup uses the layer above this dialog's light-dismiss layer.
        var dialog = OptionsDialog.ShowForItems(OptionsDialog.DialogMode.SpeedUpItems, LightDismissLayer + 1,
            new UnityEngine.Rect(screenPoint.x - (screenSize.x / 2f), screenPoint.y - 10f, screenSize.x, 120f));
        dialog.AddItemListener(new ValueCallback<SH.Model.Item>(OnSpeedUpItemSelected));
        PopupDialog = dialog;
    }

    private void OnCancelClicked(UnityEngine.GameObject target)
    {
        if (_building == null)
        {
            return;
        }

        // Both cancel paths ask for confirmation. Type 17 confirms through OnTrapCancelConfirmed,
        // other types through OnTroopCancelConfirmed.
        if (_building.BuildingType == 17)
        {
            ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.igx(-474630924)), Localization.Get(StringTable.igx(-474660061))).AddSelectionHandler(
                new ConfirmDialog2.DialogCallback(OnTrapCancelConfirmed));
            return;
        }

        ConfirmDialog2.CreateConfirmDialog(Localization.Get(StringTable.igx(-474630924)), Localization.Get(StringTable.igx(-474660094))).AddSelectionHandler(
            new ConfirmDialog2.DialogCallback(OnTroopCancelConfirmed));
    }

    private void OnTrainClicked(UnityEngine.GameObject target)
    {
        // The click context is built before the checks so a resource purchase can replay this
        // exact click later through TrainingContext.
        var clickContext = new ClickContext();
        clickContext.target = target;
        clickContext.owner = this;
        if (_building == null || SH.Model.Troop.CalculateUnitCount(_selectedTroops) <= 0)
        {
            return;
        }

        var context = new TrainingContext();
        context.clickContext = clickContext;
        context.cost = _building.CalculateTroopCost(_selectedTroops);
        // A shortfall in any one of crystal, mithril or gold opens the shortage dialog with the
        // cost value rounded up. Closing that dialog calls TrainingContext.OnResourcesPurchased.
        if ((_city.CrystalAvailable < context.cost.Crystal)
            || (_city.MithrilAvailable < context.cost.Mithril) || (_city.GoldAvailable < context.cost.Gold))
        {
            ResourceShortageDialog.Open((long)System.Math.Ceiling(context.cost.ComputeCostValue(_city))).AddCloseListener(new System.Action(context.OnResourcesPurchased));
            return;
        }

        // Type 17 starts training directly with TrainTroops; other types go through
        // QueueTroopTraining. The dialog is rebuilt only when the call reports success.
        var started = true;
        if (_building.BuildingType == 17)
        {
            started &= _city.TrainTroops(_building, _selectedTroops.ToArray());
        }
        else
        {
            started &= _city.QueueTroopTraining(_building, _selectedTroops.ToArray());
        }

        if (started)
        {
            ScheduleReopen();
        }
    }

    /// <summary>
    /// Counts distinct troop types across the current selection, the pending candidates and the new
    /// troop, and allows the troop only if that count stays within Info.UpdatedAt. Selected types
    /// {1,2}, candidate {3} and troop type 2 give 3 types, allowed when UpdatedAt is 3. Troop type
    /// 4 would give 4 and be rejected.
    /// </summary>
    private bool FitsSlotLimit(System.Collections.Generic.List<SH.Model.Troop> candidates, SH.Model.Troop troop)
    {
        var types = new System.Collections.Generic.HashSet<int>();
        for (var i = 0; i < _selectedTroops.Count; i++)
        {
            types.Add(_selectedTroops[i].Type);
        }

        for (var i = 0; i < candidates.Count; i++)
        {
            types.Add(candidates[i].Type);
        }

        types.Add(troop.Type);
        return types.Count <= _building.Info.UpdatedAt;
    }

    /// <summary>
    /// Greedily adds candidates from the pool in order. Each type's amount is capped in turn by
    /// free capacity, gold, crystal, mithril and, when the building has an energy cap, energy.
    /// Capacity is Info.CreatedAt minus the space used by selection and candidates. The string
    /// returned is the reason from the last cap that hit zero, and later caps overwrite earlier
    /// ones.
    /// </summary>
    private string FillAutoTroops(System.Collections.Generic.List<SH.Model.Troop> candidates)
    {
        long amount;
        var message = string.Empty;
        for (var i = 0; i < _availableTroops.Count; i++)
        {
            if (_availableTroops[i].Amount <= 0 || !FitsSlotLimit(candidates, _availableTroops[i]))
            {
                continue;
            }

            var unit = _city.GetTile(_availableTroops[i].Type, 0);
            var usedSpace = SH.Model.Troop.CalculateUnitSpace(_selectedTroops, _city) + SH.Model.Troop.CalculateUnitSpace(candidates, _city);
            amount = _availableTroops[i].Amount;
            // Integer division keeps only whole units. With capacity 100, 40 used and UnitSpace 3,
            // at most 20 units fit.
            amount = System.Math.Min(amount, (_building.Info.CreatedAt - usedSpace) / unit.UnitSpace);
            if (amount == 0)
            {
                message = Localization.Get(StringTable.igx(-474659870));
            }

            var selectedCost = _building.CalculateTroopCost(_selectedTroops);
            var candidateCost = _building.CalculateTroopCost(candidates);
            // The per-unit cost is the template scaled by the building's resource and time ratios,
            // matching what CalculateTroopCost charges for the selection.
            var unitCost = unit.unitTemplate.Scale(_building.TroopResourceCostRatio, _building.TroopTimeCostRatio);
            if (unit.unitTemplate.Gold > 0 && amount > 0)
            {
                // Affordable units are what is left after the selection and earlier candidates are
                // paid for. With 1000 gold, 400 and 100 already committed and 50 gold a unit, the
                // cap is 10.
                amount = System.Math.Min(amount, (_city.GoldAvailable - selectedCost.Gold - candidateCost.Gold) / unitCost.Gold);
                if (amount == 0)
                {
                    message = Localization.Get(StringTable.igx(-474659899));
                }
            }

            if (unit.unitTemplate.Crystal > 0 && amount > 0)
            {
                amount = System.Math.Min(amount, (_city.CrystalAvailable - selectedCost.Crystal - candidateCost.Crystal) / unitCost.Crystal);
                if (amount == 0)
                {
                    message = Localization.Get(StringTable.igx(-474659935));
                }
            }

            if (unit.unitTemplate.Mithril > 0 && amount > 0)
            {
                amount = System.Math.Min(amount, (_city.MithrilAvailable - selectedCost.Mithril - candidateCost.Mithril) / unitCost.Mithril);
                if (amount == 0)
                {
                    message = Localization.Get(StringTable.igx(-474659968));
                }
            }

            if (unit.unitTemplate.Tokens > 0 && amount > 0 && _building.HasEnergyCap)
            {
                // Energy is computed in float and truncated back to long, so 7.9 units of
                // remaining energy allow 7.
                amount = (long)System.Math.Min((float)amount,
                    (_building.Energy - _building.ScaleEnergyCost(selectedCost.Tokens) - _building.ScaleEnergyCost(candidateCost.Tokens)) / _building.ScaleEnergyCost(unitCost.Tokens));
                if (amount == 0)
                {
                    message = TextHelper.FormatLocalized(StringTable.igx(-474659741), new object[] { _building.Info.Name });
                }
            }

            // Resources already overcommitted make the divisions negative. Clamping at 0 means
            // such a type is skipped rather than added with a negative amount.
            amount = System.Math.Max(0, amount);
            if (amount > 0)
            {
                candidates.Add(new SH.Model.Troop { Type = _availableTroops[i].Type, Amount = amount });
            }
        }

        return message;
    }

    /// <summary>
    /// Toggles auto-fill for building type 17 only. Turning it off moves every selected troop back
    /// to the pool. Turning it on moves all candidates from FillAutoTroops into the selection.
    /// </summary>
    private void OnAutoFillClicked(UnityEngine.GameObject target)
    {
        if (_building == null || _building.BuildingType != 17)
        {
            return;
        }

        if (AutoFillActive)
        {
            AutoFillActive = false;
            if (SH.Model.Troop.CalculateUnitCount(_selectedTroops) > 0)
            {
                SH.Model.Troop.AddTroops(_availableTroops, _selectedTroops);
                _selectedTroops.Clear();
            }

            return;
        }

        AutoFillActive = true;
        var candidates = new System.Collections.Generic.List<SH.Model.Troop>();
        var message = FillAutoTroops(candidates);
        if (SH.Model.Troop.CalculateUnitCount(candidates) > 0)
        {
            for (var i = 0; i < candidates.Count; i++)
            {
                SH.Model.Troop.AddTroop(_selectedTroops, candidates[i]);
                SH.Model.Troop.RemoveTroop(_availableTroops, candidates[i], false);
            }
        }
        else if (SH.Model.Troop.CalculateUnitCount(_selectedTroops) == 0)
        {
            AutoFillActive = false;
            MessageDialog2.ShowMessage(message);
        }
    }

    private void OnSelectedTroopsCollectionChanged(object sender, Mineria.Data.CollectionChangedEventArgs e)
    {
        RefreshSlots();
    }

    private void OnSelectedTroopsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        RefreshCosts();
    }

    private void OnBuildingPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // The first pair of property names only refreshes costs. The second pair rebuilds the
        // whole dialog.
        var names = new Mineria.Data.PropertyNameCollection(e);
        if (names.Contains(StringTable.igx(-474659772), StringTable.igx(-474659802)))
        {
            RefreshCosts();
        }

        if (names.Contains(StringTable.igx(-474622568), StringTable.igx(-474654752)))
        {
            ScheduleReopen();
        }
    }

    /// <summary>
    /// Tapping a filled slot removes one unit. Once the press has been held past one second, it
    /// removes up to 10. Holding also selects that troop type in the open picker. Nothing changes
    /// once training has started.
    /// </summary>
    private void OnTroopSlotSelected(object sender, System.EventArgs e)
    {
        if ((_building == null)
            || (_building.TotalTroopsInTraining != 0))
        {
            return;
        }

        var slot = sender as TroopSlot;
        var pressAndHold = slot.GetRootObject().GetComponent<Mineria.GUI.PressAndHold>();
        if (slot.GetTroop() == null)
        {
            return;
        }

        var amount = System.Math.Min(1L, slot.GetTroop().Amount);
        if (pressAndHold.TimeElapsed > 1f)
        {
            amount = System.Math.Min(10L, slot.GetTroop().Amount);
        }

        if (pressAndHold.IsHolding)
        {
            if (_building.BuildingType == 17)
            {
                if (_trapDialog != null)
                {
                    _trapDialog.SelectItemByType(slot.GetTroop().Type);
                }
            }
            else if (_troopDialog != null)
            {
                _troopDialog.SelectTroopByType(slot.GetTroop().Type);
            }
        }

        if (amount <= 0)
        {
            return;
        }

        var type = slot.GetTroop().Type;
        var removed = new SH.Model.Troop();
        removed.Type = type;
        removed.Amount = amount;
        SH.Model.Troop.RemoveTroop(_selectedTroops, removed, true);
        // Only type 17 returns removed units to the pool. Other types just drop them from the
        // selection.
        if (_building.BuildingType != 17)
        {
            return;
        }

        var returned = new SH.Model.Troop();
        returned.Type = type;
        returned.Amount = amount;
        SH.Model.Troop.AddTroop(_availableTroops, returned);
    }

    /// <summary>
    /// Shows the selection's costs and capacity. Capacity fill is used space over Info.CreatedAt,
    /// so 30 of 120 sets the slider to 0.25, and the bar sprite switches when exactly full. The
    /// idle branch shows cost-based time and prices. The training branch animates progress instead.
    /// </summary>
    private void RefreshCosts()
    {
        if ((_building == null) || (IsDisposed))
        {
            return;
        }

        var cost = _building.CalculateTroopCost(_selectedTroops);
        _crystalLabel.text = cost.Crystal.ToString(StringTable.igx(-474631807));
        _mithrilLabel.text = cost.Mithril.ToString(StringTable.igx(-474631807));
        _goldLabel.text = cost.Gold.ToString(StringTable.igx(-474631807));
        var usedSpace = SH.Model.Troop.CalculateUnitSpace(_selectedTroops, _city);
        _capacityLabel.text = string.Format(Localization.Get(StringTable.igx(-474659826)), usedSpace, _building.Info.CreatedAt);
        _capacitySlider.value = (float)usedSpace / (float)_building.Info.CreatedAt;
        _capacityBar.spriteName = usedSpace == _building.Info.CreatedAt ? StringTable.igx(-474635821) : StringTable.igx(-474652368);
        if (_building.TotalTroopsInTraining == 0)
        {
            _progressSlider.Value = 0.0f;
            _progressSlider.Target = 0.0f;
            _progressSlider.TargetTime = System.DateTime.UtcNow;
            _progressSlider.Slider.foregroundWidget.gameObject.SetActive(false);
            _progressSlider.gameObject.SetActive(false);
            if (_building.HasEnergyCap)
            {
                _energyPanel.SetActive(true);
                // The energy figure is the scaled Tokens cost divided by
                // GameSettings.TimeToEnergyRatio.
                _energyLabel.text = (_building.ScaleEnergyCost(cost.Tokens) / GameSettings.TimeToEnergyRatio).ToString(StringTable.igx(-474631807));
            }
            else
            {
                _energyPanel.SetActive(false);
            }

            _timeLabel.text = TextHelper.FormatSeconds(0.0f);
            // Cost Tokens are formatted as seconds, the same amount the instant-finish price is
            // derived from.
            _durationLabel.text = TextHelper.FormatSeconds(cost.Tokens);
            _trainButton.spriteName = usedSpace > 0 ? StringTable.igx(-474624671) : StringTable.igx(-474624883);
            _instantPriceLabel.text = cost.Tokens > 0
                ? ItemCatalog.Current.GetPrice(cost.Tokens).ToString(StringTable.igx(-474631807))
                : StringTable.igx(-474640039);
            _instantButton.spriteName = cost.Tokens > 0 ? StringTable.igx(-474631849) : StringTable.igx(-474624883);
            WidgetLayoutHelper.ResetAnchors(_trainButton.gameObject);
            WidgetLayoutHelper.ResetAnchors(_instantButton.gameObject);
            return;
        }

        _progressSlider.Slider.foregroundWidget.gameObject.SetActive(true);
        // Progress is one minus the remaining time over one unit's full time for the first queued
        // troop. With 30 s left and a 60 s unit time, the slider starts at 0.5 and glides to 1
        // over those 30 s.
        _progressSlider.Value = 1f - (float)(_building.CurrentUnitTrainingTime.TotalSeconds /
                                             (_city.GetTile(_building.Troops[0].Type, 0).unitTemplate.Tokens *
                                              _building.TroopTimeCostRatio));
        _progressSlider.Target = 1f;
        _progressSlider.TargetTime = System.DateTime.UtcNow.AddSeconds(_building.CurrentUnitTrainingTime.TotalSeconds);
        _progressSlider.gameObject.SetActive(true);
        _energyPanel.SetActive(false);
        _timeLabel.text = TextHelper.FormatDuration(_building.CurrentUnitTrainingTime);
        _durationLabel.text = TextHelper.FormatDuration(_building.TotalTrainingTime);
        WidgetLayoutHelper.ResetAnchors(_speedUpButton.gameObject);
    }

    /// <summary>
    /// Enables the first Info.UpdatedAt slots and disables the rest. It fills the slots in
    /// selection order and clears the others, resets auto-fill when the selection is empty, then
    /// refreshes costs. Every change to the selection list comes through here.
    /// </summary>
    private void RefreshSlots()
    {
        if (_building == null || this.IsDisposed)
        {
            return;
        }

        var info = _building.Info;
        for (var i = 0; i < _troopSlots.Length; i++)
        {
            if (i < info.UpdatedAt)
            {
                _troopSlots[i].SetIsDisabled(false);
                continue;
            }

            _troopSlots[i].SetIsDisabled(true);
        }

        MineriaExtensions.GetChild<UILabel>(DialogObject, StringTable.igx(-474642339)).text = _building.BuildingType == 17
            ? Localization.Get(StringTable.igx(-474660024))
            : Localization.Get(StringTable.igx(-474660002));
        for (var i = 0; i < _troopSlots.Length; i++)
        {
            if (i < _selectedTroops.Count)
            {
                _troopSlots[i].SetTroop(_selectedTroops[i]);
                continue;
            }

            _troopSlots[i].SetTroop(null);
        }

        if (_selectedTroops.Count == 0)
        {
            AutoFillActive = false;
        }

        RefreshCosts();
    }

    /// <summary>
    /// Teardown order: stop the per-second update, flush pending dialogs, close any popup, notify
    /// the city about the building, detach from the building and selection events, then destroy the
    /// slots and child pickers before the base dialog.
    /// </summary>
    protected override void _DestroyDialog()
    {
        Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
        DialogManager.GetInstance().Flush();
        PopupDialog = null;
        _city.NotifyStateChanged(_building);
        if (_building != null)
        {
            _building.PropertyChanged -= OnBuildingPropertyChanged;
        }

        if (_selectedTroops != null)
        {
            _selectedTroops.PropertyChanged -= OnSelectedTroopsPropertyChanged;
            _selectedTroops.CollectionChanged -= OnSelectedTroopsCollectionChanged;
        }

        for (var i = 0; i < _troopSlots.Length; i++)
        {
            _troopSlots[i].RemoveSelectedHandler(OnTroopSlotSelected);
            ResourceHelper.DestroyAndClear(ref _troopSlots[i]);
        }

        ResourceHelper.DestroyAndClear(ref _troopDialog);
        ResourceHelper.DestroyAndClear(ref _trapDialog);
        base._DestroyDialog();
    }

    /// <summary>
    /// Creates the dialog under the game view root, passing the city and building as creation
    /// arguments.
    /// </summary>
    public static TroopTrainingDialog2 Create(CityBase city, Building building)
    {
        return Mineria.GUI.UIDialog.CreateDialog<TroopTrainingDialog2>(GameViewHelper.GetRootObject(), StringTable.igx(-474659610),
            city, building);
    }

    private static void OnNoTrapsClicked(UnityEngine.GameObject target)
    {
        MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474659643)));
    }

    /// <summary>
    /// Type 17 opens TroopTrainingDialog with both the selection and the pool, warning first when
    /// the pool is empty. Other types open TroopTrainingDialog3 with the selection only. Both
    /// pickers edit the same lists this dialog listens to.
    /// </summary>
    private void OpenTroopPicker()
    {
        if (IsDisposed)
        {
            return;
        }

        if (_building.BuildingType == 17)
        {
            if (SH.Model.Troop.CalculateUnitCount(_availableTroops) == 0)
            {
                MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474659643)));
            }

            _trapDialog = TroopTrainingDialog.Create(_city, _building, _selectedTroops, _availableTroops, _lightDismissLayer);
            return;
        }

        _troopDialog = TroopTrainingDialog3.Open(_city, _building, _selectedTroops, _lightDismissLayer);
    }

    /// <summary>
    /// Closes this dialog and every light-dismiss dialog, then builds a fresh instance. If training
    /// has started, the new instance is shown inside a deferred building dialog.
    /// </summary>
    private void Reopen()
    {
        if (IsDisposed)
        {
            return;
        }

        CloseDialog();
        Mineria.GUI.UIDialog.ClearLightDismissDialogs();
        if (_building.TotalTroopsInTraining == 0)
        {
            Create(_city, _building);
            return;
        }

        BuildingDialog.OpenBuildingDialogDeferred(_city, _building, false).ShowDialog(Create(_city, _building));
    }

    /// <summary>
    /// The selection is cleared only when the instant purchase reports success.
    /// </summary>
    private void FinishImmediately()
    {
        if (!_city.BuyInstantTraining(Player.Current, _building, _selectedTroops.ToArray()))
        {
            return;
        }

        _selectedTroops.Clear();
        RefreshSlots();
    }

    /// <summary>
    /// Checks that one item of the chosen type is affordable before spending it. The speed-up goes
    /// through the current player's main city, not _city.
    /// </summary>
    private void OnSpeedUpItemSelected(SH.Model.Item item)
    {
        if (!Player.Current.CanAfford(item.Type, 1))
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_NOT_ENOUGH_GEM);
            return;
        }

        Player.Current.MainCity.SpeedUpTrainingWithItem(Player.Current, _building, item.Type);
    }

    private void OnTrapCancelConfirmed(int button)
    {
        // Button 0 confirms; any other button leaves training untouched.
        if (button != 0)
        {
            return;
        }

        // Iterates over a copy because _selectedTroops can be the building's own list, which these
        // calls may change while the loop runs.
        var troops = SH.Model.Troop.CopyTroops(_selectedTroops);
        for (var i = 0; i < troops.Count; i++)
        {
            _city.RemoveTroopsFromTraining(_building, troops[i]);
        }

        ScheduleReopen();
    }

    private void OnTroopCancelConfirmed(int button)
    {
        if (button != 0)
        {
            return;
        }

        // Same copy-then-loop as OnTrapCancelConfirmed, but each troop goes through
        // AssignTroopToBuilding.
        var troops = SH.Model.Troop.CopyTroops(_selectedTroops);
        for (var i = 0; i < troops.Count; i++)
        {
            _city.AssignTroopToBuilding(_building, troops[i]);
        }

        ScheduleReopen();
    }

    private TroopSlot[] _troopSlots;
    private UnityEngine.GameObject _energyPanel;
    private UILabel _energyLabel;
    private Mineria.GUI.UISmoothSlider _progressSlider;
    private UILabel _timeLabel;
    private UILabel _capacityLabel;
    private UISlider _capacitySlider;
    private UISprite _capacityBar;
    private UILabel _crystalLabel;
    private UILabel _mithrilLabel;
    private UILabel _goldLabel;
    private UILabel _durationLabel;
    private UILabel _instantPriceLabel;
    private UISprite _trainButton;
    private UISprite _instantButton;
    private UISprite _speedUpButton;
    private CityBase _city;
    private Building _building;
    /// <summary>
    /// Either the building's own Troops list or a list owned by this dialog. Its change events
    /// drive RefreshSlots and RefreshCosts.
    /// </summary>
    private Mineria.Data.ObservableList<SH.Model.Troop> _selectedTroops;
    /// <summary>
    /// Troops still free to select, built from a copy of the city's woundedTroops.
    /// </summary>
    private Mineria.Data.ObservableList<SH.Model.Troop> _availableTroops;
    private TroopTrainingDialog3 _troopDialog;
    private TroopTrainingDialog _trapDialog;
    private bool _autoFillActive;
    private Mineria.GUI.UIDialog _popupDialog;
    /// <summary>
    /// Static and shared by every instance; it is set on the first dialog that needs it.
    /// </summary>
    private static UIEventListener.VoidDelegate _noTrapsClickHandler;

    private sealed partial class TrainingContext
    {
        /// <summary>
        /// The cost captured when the shortage was found, used to work out what to buy.
        /// </summary>
        internal ResourceCost cost;
        internal ClickContext clickContext;

        /// <summary>
        /// Buys what is missing and clicks train again.
        /// </summary>
        internal void OnResourcesPurchased()
        {
            // Buys only the shortfall against the city's current stock, then replays the original
            // train click. That click checks resources again and can reopen the shortage dialog.
            var owner = clickContext.owner;
            var missing = cost.ComputeShortfall(owner._city);
            owner._city.BuyResource(Player.Current, missing.Crystal, missing.Mithril, missing.Gold);
            owner.OnTrainClicked(clickContext.target);
        }
    }

    /// <summary>
    /// Holds the clicked button and the dialog, so a deferred retry can call OnTrainClicked on the
    /// same instance.
    /// </summary>
    private sealed class ClickContext
    {
        internal UnityEngine.GameObject target;
        internal TroopTrainingDialog2 owner;
    }
}
