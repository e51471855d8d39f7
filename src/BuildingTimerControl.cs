using UnityEngine;

public sealed class BuildingTimerControl : ClickableControl
{
    public BuildingTimerControl(GameObject argParent, BuildingDialog argDialog)
        : base(StringTable.igx(-474630293), argParent, argDialog)
    {
    }

    protected override bool CanActivate()
    {
        UISprite spriteWorking = UIObject.FindChildComponentByName<UISprite>(StringTable.igx(-474631528));
        UI2DSprite sprite2dWorking = UIObject.GetChild<UI2DSprite>(StringTable.igx(-474627752));

        if (GetSourceData() != null)
        {
            switch (GetSourceData().BuildingType)
            {
            case 2:
            case 59:
                spriteWorking.gameObject.SetActive(true);
                sprite2dWorking.gameObject.SetActive(false);
                spriteWorking.spriteName = StringTable.igx(-474630326);
                break;
            case 1:
            case 58:
                spriteWorking.gameObject.SetActive(true);
                sprite2dWorking.gameObject.SetActive(false);
                spriteWorking.spriteName = StringTable.igx(-474630312);
                break;
            case 0:
            case 61:
                spriteWorking.gameObject.SetActive(false);
                sprite2dWorking.gameObject.SetActive(true);
                break;
            }
        }

        bool updated = false;

        if (GetSourceData() != null)
        {
            if (ResolveTarget().state == CityBase.CityState.Normal || ResolveTarget().state == CityBase.CityState.Upgrading)
            {
                if (GetSourceData().State == 1)
                {
                    updated = GetSourceData().BuildingType == 1 || GetSourceData().BuildingType == 2 || GetSourceData().BuildingType == 58 || GetSourceData().BuildingType == 59 || GetSourceData().BuildingType == 61 || GetSourceData().BuildingType == 0;
                }
            }
        }

        if (updated)
        {
            UIObject.Grayscale(GetSourceData().AccumulatedResource < 1.0F);
        }

        return updated;
    }

    protected override void OnActivated()
    {
        ResolveTarget().Harvest(GetSourceData());

        CanActivate();
    }
}
