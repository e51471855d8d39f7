/*
 * Shows a confirmation dialog that lets the player build, upgrade or demolish a building, or speed
 * up work already in progress. CanActivate lets the control act only when the source data's State
 * is 0 or 2 and the resolved city is Normal. OnActivated branches on those same two State values
 * to pick localization keys. When the player confirms, it calls back into the resolved target with
 * the source data.
 */
using System;
using Mineria;
using UnityEngine;
using Mineria.GUI;

public sealed class BuildingUpgradeControl : ClickableControl
{
    public BuildingUpgradeControl(GameObject gameObject, BuildingDialog _controller)
        : base("PopupBuildingUpgrade", gameObject, _controller)
    { }

    protected override bool CanActivate()
    {
		// State 0 and 2 are the only cases OnActivated handles, so any other state leaves the
		// control inactive; GetSourceData is called again for each check rather than stored.
		return GetSourceData() != null && (GetSourceData().State == 0 || GetSourceData().State == 2) && ResolveTarget().state == CityBase.CityState.Normal;
    }

    protected override void OnActivated()
    {
        switch (GetSourceData().State)
        {
            case 0:

                string sTitle;

                if (GetSourceData().IsDestroying)
                {
                    sTitle = "%BUILDING_DESTROY_ALERT_TITLE%";
                }
                else
                {
                    sTitle = "%BUILDING_UPGRADE_ALERT_TITLE%";
                }

                string sMessage;

                if (GetSourceData().IsDestroying)
                {
                    sMessage = "%BUILDING_DESTROY_ALERT_TEXT%";
                }
                else
                {
                    sMessage = "%BUILDING_UPGRADE_ALERT_TEXT%";
                }

                // A level 0 building that is not destroyed switches to the construct text even
                // when IsDestroying is set; the title still follows IsDestroying alone.
                if ((GetSourceData().Level == 0) && (!GetSourceData().IsDestroyed))
                {

                    sMessage = "%BUILDING_CONSTRUCT_ALERT_TEXT%";
                }

                // The second format argument is the current Level when destroying and NextLevel
                // otherwise, e.g. Level 3 gives "3" for demolition and NextLevel for an upgrade.
                ConfirmDialog2.CreateConfirmDialog(
                    Localization.Get(sTitle),
                    String.Format(Localization.Get(sMessage), GetSourceData().Info.Name, (GetSourceData().IsDestroying) ? GetSourceData().Level : GetSourceData().NextLevel)
                ).AddSelectionHandler(
                    delegate(int _result)
                    {
                        // Only selection index 0 counts as confirmation; any other button closes
                        // without a callback.
                        if (_result == 0)
                        {
                            ResolveTarget().OnCALLBACK_BuildingUpgradeCreate(GetSourceData());
                        }
                    }
                );
                break;
            // State 2 offers to expedite the unfinished work instead of starting new work.
            case 2:
                ConfirmDialog2.CreateConfirmDialog(
                    Localization.Get("%BUILDING_UPGRADE_CURRENT_NOT_COMPLETE_TITLE%"),
                    Localization.Get("%BUILDING_UPGRADE_CURRENT_NOT_COMPLETE_TEXT%")
                ).AddSelectionHandler(
                    delegate(int _result)
                    {
                        if (_result == 0)
                        {
                            ResolveTarget().OnCALLBACK_BuildingUpgradeExpedite(GetSourceData());
                        }
                    }
                );
                break;
        }
    }
}
