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
            switch (GetSourceData().cel)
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
            if (ResolveTarget().state == CityBase.CityState.Idle || ResolveTarget().state == CityBase.CityState.Upgrading)
            {
                if (GetSourceData().State == 1)
                {
                    updated = GetSourceData().cel == 1 || GetSourceData().cel == 2 || GetSourceData().cel == 58 || GetSourceData().cel == 59 || GetSourceData().cel == 61 || GetSourceData().cel == 0;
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
        ResolveTarget().dzv(GetSourceData());

        CanActivate();
    }
}
