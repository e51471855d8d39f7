/*
 * Wraps a UI object with child labels named Day and Time, shows or hides it, and fills the labels
 * from the local clock each time RefreshClock is called.
 */
using System;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using UnityEngine;

/// <summary>
/// Shows the current day and time.
/// </summary>
public sealed class ClockWidget : DisposableObject
{
    private GameObject root;
    private UILabel dayLabel;
    private UILabel timeLabel;

    public ClockWidget(GameObject root)
    {
        this.root = root;
        dayLabel = root.GetChild<UILabel>("Day");
        timeLabel = root.GetChild<UILabel>("Time");
    }

    public bool IsVisible()
    {
        return root.activeSelf;
    }

    public void SetVisible(bool value)
    {
        root.SetActive(value);
    }

    public void RefreshClock()
    {
        var now = DateTime.Now;
        
        dayLabel.text = now.Day.ToString();
        // Hour and minute are passed to a localized format string, so their order and padding come
        // from the translation.
        timeLabel.text = string.Format(Localization.Get(Localization.Common_CalendarTime), now.Hour, now.Minute);
    }

    protected override void _DisposeInternal()
    {
        // Drops references only; the GameObject itself is not destroyed here.
        root = null;
        dayLabel = null;
        timeLabel = null;
    }
}
