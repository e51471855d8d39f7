/*
 * Builds badge views for a virtualized list. Each Create call wraps the given UI object in a
 * VirtualBadgeView and applies the display mode and the showName flag captured at construction. It
 * then routes the object's click to the factory's callback through a ClickContext made for that
 * badge, so the callback receives the badge view rather than the clicked GameObject.
 */
using Mineria.GUI;
using SH;
using SH.GUI;
using UnityEngine;

public sealed partial class BadgeFactory : IVirtualizedBadgeFactory
{
    private sealed partial class ClickContext
    {
        internal VirtualBadgeView badge;

        internal BadgeFactory factory;

        /// <summary>
        /// The click handler ignores the sender and reports the badge it was created for, reading
        /// the callback through the factory at click time.
        /// </summary>
        internal void OnClick(GameObject sender)
        {
            factory.callback(badge);
        }
    }

    private PrefabLabelControl.BadgeSourceData displayMode;

    private bool showName;

    private ValueCallback<VirtualBadgeView> callback;

    public BadgeFactory(PrefabLabelControl.BadgeSourceData showFlags, bool showName, ValueCallback<VirtualBadgeView> callback)
    {
        this.displayMode = showFlags;
        this.showName = showName;
        this.callback = callback;
    }

    public IVirtualizedBadge Create(GameObject UIObject)
    {
        // A fresh context per badge gives each UI object its own closure over its own
        // VirtualBadgeView.
        BadgeFactory.ClickContext context = new BadgeFactory.ClickContext();
        context.factory = this;
        context.badge = new VirtualBadgeView(UIObject);
        context.badge.SetDisplayMode(this.displayMode);
        context.badge.SetShowPriceLabel(true);
        context.badge.SetHideAmount(this.showName);
        context.badge.UIObject.GetEventListener().onClick = new UIEventListener.VoidDelegate(context.OnClick);
        return context.badge;
    }
}
