/*
 * Prefab label control holding a BadgeCounter built from a named child. Disposal destroys the
 * counter and clears its field before the base disposal runs.
 */
using Mineria;
using Mineria.GUI;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;
using UnityEngine;
public sealed class ArmyInfoPanel : PrefabLabelControl
{
    public BadgeCounter DetailView;
    public ArmyInfoPanel(GameObject parent) : base(StringTable.Get(-474635165), parent)
    {
        this.DetailView = new BadgeCounter(UIObject.GetChild(StringTable.Get(-474635757)));
    }
    protected override void _DisposeInternal()
    {
        ResourceHelper.DestroyAndClear<BadgeCounter>(ref this.DetailView);
        base._DisposeInternal();
    }
}
