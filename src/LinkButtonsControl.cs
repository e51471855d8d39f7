/*
 * Binds five child objects of a UI control to click handlers, each of which opens an external page
 * in the system browser.
 */
using Mineria.GUI;
using UnityEngine;

public sealed class LinkButtonsControl : UIControl
{
    public LinkButtonsControl(GameObject gameObject) : base(StringTable.Get(-474625567), gameObject)
    {
        // Listeners are looked up by child name; assigning onClick replaces any earlier handler
        // rather than adding one.
        this.UIObject.GetEventListener(StringTable.Get(-474625598)).onClick = new UIEventListener.VoidDelegate(OnFirstLinkClicked);
        this.UIObject.GetEventListener(StringTable.Get(-474625570)).onClick = new UIEventListener.VoidDelegate(OnSecondLinkClicked);
        this.UIObject.GetEventListener(StringTable.Get(-474625618)).onClick = new UIEventListener.VoidDelegate(OnThirdLinkClicked);
        this.UIObject.GetEventListener(StringTable.Get(-474625602)).onClick = new UIEventListener.VoidDelegate(OnFourthLinkClicked);
        this.UIObject.GetEventListener(StringTable.Get(-474625649)).onClick = new UIEventListener.VoidDelegate(OnFifthLinkClicked);
    }

    private static void OnFirstLinkClicked(GameObject go)
    {
        // The address comes from localization by key, so each language can point to its own page;
        // the clicked object is ignored.
        Application.OpenURL(Localization.Get(StringTable.Get(-474625633)));
    }

    private static void OnSecondLinkClicked(GameObject go)
    {
        Application.OpenURL(Localization.Get(StringTable.Get(-474625413)));
    }

    private static void OnThirdLinkClicked(GameObject go)
    {
        Application.OpenURL(Localization.Get(StringTable.Get(-474625445)));
    }

    private static void OnFourthLinkClicked(GameObject go)
    {
        Application.OpenURL(Localization.Get(StringTable.Get(-474625478)));
    }

    private static void OnFifthLinkClicked(GameObject go)
    {
        Application.OpenURL(Localization.Get(StringTable.Get(-474625509)));
    }
}
