/*
 * Keeps a resource bar in step with a player's resource object. The constructor copies the
 * capacity limits and the current amounts, then subscribes to property changes so that each named
 * change updates its bar. The honor amount is shown on a separate animated view. In realtime mode
 * that view shows the amount together with a scaled value, computed on a deferred update. Disposal
 * removes the subscription.
 */
using System;
using System.ComponentModel;
using UnityEngine;
using Mineria.Utils;
using SH.GUI.Control;

public sealed class PlayerResourceDisplay : ResourceBarBase
{
    IPlayerResources _resource;
    long _Crystal;
    long _Mithril;
    protected ResourceAnimation animationView;
    long _Gold;
    bool _UseRealtimeGold;

    public PlayerResourceDisplay(IPlayerResources r, GameObject o)
        : base(o)
    {
        // The maximums are set before the current values, so the first values are shown against
        // the right limits.
        ResourceLoad(r.ResourceLoad);
        GoldLoad(r.GoldLoad);
        SetPrimaryCurrent(r.Crystal);
        SetSecondaryCurrent(r.Mithril);
        SetTertiaryCurrent(r.Gold);

        animationView = o.GetChild<ResourceAnimation>("Honor");

        _resource = r;
        // Subscribes only after the initial values are set; _DisposeInternal removes this handler.
        _resource.PropertyChanged += ResourceChanged;
    }

    /// <summary>
    /// Gets the resource load.
    /// </summary>
    /// <value>The resource load.</value>
    public long ResourceLoad()
    {
        return _Crystal;
    }

    /// <summary>
    /// Sets the resource load.
    /// </summary>
    /// <value>The resource load.</value>
    public void ResourceLoad(long value)
    {
        // The one load value is kept in _Crystal and becomes the maximum for both the primary and
        // the secondary bar.
        _Crystal = value;

        var value1 = value;
        SetSecondaryMax(value1);
        SetPrimaryMax(value1);
    }

    /// <summary>
    /// Gets the gold load.
    /// </summary>
    /// <value>The gold load.</value>
    public long GoldLoad()
    {
        return _Gold;
    }

    /// <summary>
    /// Sets the gold load.
    /// </summary>
    /// <value>The gold load.</value>
    public void GoldLoad(long value)
    {
        // The gold load is stored and used as the tertiary bar's maximum.
        SetTertiaryMax(_Gold = value);
    }

    public long HonorAmount()
    {
        return _Mithril;
    }

    public void HonorAmount(long value)
    {
        _Mithril = value;
        // Stored in _Mithril, which holds the honor amount, then the animated view is redrawn.
        UpdateGoldValue();
    }

    public bool AnimationVisible()
    {
        return animationView.gameObject.activeSelf;
    }

    public void SetCountVisible(bool value)
    {
        animationView.gameObject.SetActive(value);
    }

    public bool UseAnimation()
    {
        return _UseRealtimeGold;
    }

    public void SetWarning(bool value)
    {
        _UseRealtimeGold = value;
        UpdateGoldValue();
    }

    void UpdateGoldValue()
    {
        // The scaled text is shown only in realtime mode and only when amount times the setting
        // reaches 1; for example, 50 times 0.1 gives 5, which passes.
        if (_UseRealtimeGold && _Mithril * GameSettings2.Current.CameraSmoothing >= 1f)
        {
            // The text is written on a later update through the manager rather than right here.
            UpdateManager.BeginInvoke(this._UpdateGoldValue);
        }
        else
        {
            // Start and end are the same, so the view shows the amount without counting between
            // two values.
            UpdateAnimation(animationView, _Mithril, _Mithril);
        }
    }

    void ResourceChanged(object sender, PropertyChangedEventArgs e)
    {
        // One change notification can name several properties, and each is checked on its own, so
        // several bars can update at once.
        var changeProps = new Mineria.Data.PropertyNameCollection(e);
        if (changeProps.Contains("Crystal"))
        {
            SetPrimaryCurrent(_resource.Crystal);
        }
        if (changeProps.Contains("Mithril"))
        {
            SetSecondaryCurrent(_resource.Mithril);
        }
        if (changeProps.Contains("Gold"))
        {
            SetTertiaryCurrent(_resource.Gold);
        }
        if (changeProps.Contains("Honor"))
        {
            // Honor is cast to long and goes through HonorAmount, which also redraws the animated
            // view.
            HonorAmount((long)_resource.Honor);
        }
    }

    protected override void _DisposeInternal()
    {
        // The handler is detached once and the reference is cleared, so a second dispose does
        // nothing.
        if (_resource != null)
        {
            _resource.PropertyChanged -= ResourceChanged;
            _resource = null;
        }
    }

    void _UpdateGoldValue()
    {
        // This deferred call can run after disposal, and the check skips writing to the view in
        // that case.
        if (!IsDisposed)
        {
            animationView.SetNumber(string.Format("{0} ({1})", _Mithril, _Mithril * GameSettings2.Current.CameraSmoothing));
        }
    }
}
