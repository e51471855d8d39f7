/*
 * A building dialog control that runs OnActivated on click only while CanActivate allows it.
 * Subclasses override both and read the dialog's session and building through the protected
 * helpers.
 */
using System;

using Mineria.GUI;
using SH.Model;

using Object = UnityEngine.Object;

public class ClickableControl : UIControl
{
    protected BuildingDialog controller;

    public ClickableControl(String name, UnityEngine.GameObject uiObject, BuildingDialog controller)
        : base(name, uiObject)
    {
        this.controller = controller;
        UIObject.GetEventListener().onClick = OnClicked;
    }

    protected CityBase ResolveTarget()
    {
        return this.controller.GetSession();
    }

    protected Building GetSourceData()
    {
        return this.controller.GetBuilding();
    }

    public bool IsAvailable()
    {
        return CanActivate();
    }

    protected virtual void OnActivated()
    {
    }

    protected virtual bool CanActivate()
    {
        // By default, activation needs a building whose State is not -1.
        return GetSourceData() != null && GetSourceData().State != -1L;
    }

    private void OnClicked(UnityEngine.GameObject sender)
    {
        if (CanActivate())
        {
            OnActivated();
        }
    }
}
