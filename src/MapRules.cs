/// <summary>
/// Map action control that collects accumulated resources from a cell the player owns. _CanActivate
/// shows the action only for an owned, non-type-19 resource cell off the world map, picking its
/// icon by cell type and greying it when there is no army or little has accumulated. Activation
/// calls Harvest, which clamps the amount to the army's free load, builds the harvest request,
/// spawns the effect through SpawnHarvestEffect and shows floating text. Harvest's return value is
/// ignored by _OnActivate.
/// </summary>
public sealed class MapRules : MapCellControl
{
    public MapRules(UnityEngine.GameObject _UIObject, SH.GUI.Dialog.MapActionDialog _dialog) : base(StringTable.GetString(-474630293), _UIObject, _dialog)
    {
    }

    protected override bool _CanActivate()
    {
        // Types 6 and 7 use the sprite icon with a named sprite; type 17 switches to the 2D
        // sprite; other types leave both icons as they are.
        UISprite lTargetIcon = MineriaExtensions.FindChildComponentByName<UISprite>(UIObject, StringTable.GetString(-474631528));
        UI2DSprite lTargetIconSprite = MineriaExtensions.GetChild<UI2DSprite>(UIObject, StringTable.GetString(-474627752));

        if (GetSelectedCell() != null)
        {
            switch (GetSelectedCell().Type)
            {
                case 6:
                    {
                        lTargetIcon.gameObject.SetActive(true);
                        lTargetIconSprite.gameObject.SetActive(false);
                        lTargetIcon.spriteName = StringTable.GetString(-474630312);
                        break;
                    }
                case 7:
                    {
                        lTargetIcon.gameObject.SetActive(true);
                        lTargetIconSprite.gameObject.SetActive(false);
                        lTargetIcon.spriteName = StringTable.GetString(-474630326);
                        break;
                    }
                case 17:
                    {
                        lTargetIcon.gameObject.SetActive(false);
                        lTargetIconSprite.gameObject.SetActive(true);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }
        }

        // All five conditions must hold; a null cell or resource, a foreign owner, a non-resource
        // cell or a world-map continent hides the action.
        bool lHas = (GetSelectedCell() != null &&
                      GetSelectedCell().Resource != null &&
                      GetSelectedCell().IsOwnedBy(Player.Current) &&
                      GetSelectedCell().IsResource &&
                      !GetSelectedCell().Continent.IsWorldMap);
        
        if (lHas && GetSelectedCell().Type == 19)
        {
            lHas = false;
        }
        
        if (lHas)
        {
            // The action stays available but greyed when no army is present or at most 1.0 has
            // accumulated; for example 0.8 greys it.
            bool lIsAccumulateOk = (GetSelectedCell().Army != null) && (GetSelectedCell().Resource.CalculateAccumulatedResource() > 1.0f);
            MineriaExtensions.Grayscale(UIObject, !lIsAccumulateOk);
        }
        
        return lHas;
    }

    protected override void _OnActivate()
    {
        Harvest(GetSelectedCell());
    }

    /// <summary>
    /// Returns true for a type-19 cell or when the army had no free room for this resource, false
    /// otherwise, including when the cell is under attack or has no resource or army.
    /// </summary>
    public static bool Harvest(
        SH.Model.MapCell _mapCell)
    {
        long lCollectQuantity;
        long lArmyLoad;
        string lSFXFilename;
        bool lExceedLimit = false;

        if (!_mapCell.IsUnderAttack)
        {
            if (_mapCell.Resource != null && _mapCell.Army != null)
            {
                lSFXFilename = null;
                // Fractions are truncated; 0.9 accumulated gives 0 and returns false without any
                // message.
                lCollectQuantity = (long)_mapCell.Resource.CalculateAccumulatedResource();
                if (lCollectQuantity > 0L)
                {
                    // Types 6 and 7 are limited by the army's resource load, type 17 by its gold
                    // load below.
                    lArmyLoad = _mapCell.Army.GetArmyResourceLoad(Player.Current);

                    switch (_mapCell.Type)
                    {
                        case 6:
                            {
                                lSFXFilename = StringTable.GetString(-474630378);
                                // Clamps to the army's free room: load 1000, Crystal 800,
                                // accumulated 500 gives 800+500 > 1000, so 200 is collected.
                                if ((_mapCell.Army.Crystal + lCollectQuantity) > lArmyLoad)
                                {
                                    lCollectQuantity = lArmyLoad - _mapCell.Army.Crystal;
                                }
                                break;
                            }
                        case 7:
                            {
                                lSFXFilename = StringTable.GetString(-474630198);
                                if ((_mapCell.Army.Mithril + lCollectQuantity) > lArmyLoad)
                                {
                                    lCollectQuantity = lArmyLoad - _mapCell.Army.Mithril;
                                }
                                break;
                            }
                        case 17:
                        {
                            lArmyLoad = _mapCell.Army.GetArmyGoldLoad(Player.Current);
                            lSFXFilename = StringTable.GetString(-474630232);
                            if ((_mapCell.Army.Gold + lCollectQuantity) > lArmyLoad)
                            {
                                lCollectQuantity = lArmyLoad - _mapCell.Army.Gold;
                            }
                            break;
                        }
                        case 19:
                        {
                            // Type 19 returns before any request, effect or text.
                            return true;
                        }
                        // Other types keep the full amount with no sound name and still build the
                        // request.
                        default:
                        {
                            break;
                        }
                    }

                    // Zero or less here means the army was already full, for example Crystal equal
                    // to the load, which leads to the notice branch.
                    if (lCollectQuantity > 0L)
                    {
                        LordInfoRequest lHarvestResourceRequest = new LordInfoRequest();
                        // The request carries the continent id and the cell's X and Y in these
                        // fields.
                        lHarvestResourceRequest.PlayerName = _mapCell.Continent.Id;
                        lHarvestResourceRequest.Season = _mapCell.X;
                        lHarvestResourceRequest.Count = _mapCell.Y;

                        // The request object is built and attached, with no response handler set.
                        new GuildMembersRequest()
                            .WithRequest(lHarvestResourceRequest);

                        SpawnHarvestEffect(_mapCell);

                        // Offsets the grid origin by half of Dimension tiles on X and Z to reach the
                        // point the text rises from.
                        UnityEngine.Vector3 floatTextLocation = ScreenGeometry.GridToWorld(_mapCell.MapLocation) +
                            new UnityEngine.Vector3(
                                _mapCell.Info.Dimension * 0.5f * ScreenGeometry.tileSize,
                                0.0f,
                                _mapCell.Info.Dimension * 0.5f * ScreenGeometry.tileSize);
                        
                        // Start and end points are one and two tiles above the footprint centre;
                        // the format shows the collected amount.
                        SH.GUI.Control.FloatingText.Show(
                            lSFXFilename,
                            string.Format(StringTable.GetString(-474630258), lCollectQuantity),
                            null,
                            floatTextLocation + (UnityEngine.Vector3.up * ScreenGeometry.tileSize),
                            floatTextLocation + (UnityEngine.Vector3.up * ScreenGeometry.tileSize * 2.0f),
                            new UnityEngine.Vector3(48.5f, 45.0f, 0.0f),
                            UnityEngine.Vector3.one * 0.015f, 1.0f);
                    }
                    else
                    {
                        // Apart from type 19, this is the only path that returns true.
                        lExceedLimit = true;
                        MessageDialog2.ShowNotice(Localization.Get(StringTable.GetString(-474630248)));
                    }
                }
                else
                {
                    return false;
                }
            }
        }
        else
        {
            // Under attack nothing is collected and the method returns false.
            MessageDialog2.ShowErrorCode(ServerError.ERROR_HARVEST_UNDER_ATTACK);
        }

        return lExceedLimit;
    }

    /// <summary>
    /// Plays the prefab and sound for the cell type at the centre of its footprint; type 19 spawns
    /// nothing.
    /// </summary>
    public static void SpawnHarvestEffect(
        SH.Model.MapCell _mapCell)
    {
        string lPrefabName = null;
        string lSFXSound = null;

        switch (_mapCell.Type)
        {
            case 6:
                lPrefabName = StringTable.GetString(-474630022);
                lSFXSound = StringTable.GetString(-474630055);
                break;
            case 7:
                lPrefabName = StringTable.GetString(-474630109);
                lSFXSound = StringTable.GetString(-474630138);
                break;
            case 17:
                lPrefabName = StringTable.GetString(-474629912);
                // Type 17 reuses the same sound as type 6.
                lSFXSound = StringTable.GetString(-474630055);
                break;
            case 19:
                return;
            default:
                break;
        }
        
        UnityEngine.Vector3 floatTextLocation = ScreenGeometry.GridToWorld(_mapCell.MapLocation) +
                                                new UnityEngine.Vector3(
                                                    _mapCell.Info.Dimension * 0.5f * ScreenGeometry.tileSize,
                                                    0.0f,
                                                    _mapCell.Info.Dimension * 0.5f * ScreenGeometry.tileSize);

        UnityEngine.GameObject lHarvestEffectObject = ResourceHelper.LoadInstance(lPrefabName);
        lHarvestEffectObject.GetComponent<UnityEngine.Renderer>().sortingLayerName = StringTable.GetString(-474623896);
        // Subtracting the camera's forward vector moves the effect one unit toward the camera.
        lHarvestEffectObject.transform.localPosition = floatTextLocation - GameViewHelper.GetCameraForward();
        Mineria.Audio.AudioManager.PlaySound(lSFXSound);
    }
}
