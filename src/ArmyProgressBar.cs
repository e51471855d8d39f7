using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using System;
using UnityEngine;

/// <summary>
/// Shows the countdown bar for the army the current report targets. It hides itself when there is
/// none, and shows again when the report changes.
/// </summary>
public sealed class ArmyProgressBar : DisposableObject, IUpdatable
{
    private UISmoothSlider _progress;
    private UILabel _text;

    public ArmyProgressBar(GameObject widget)
    {
        _progress = widget.GetComponent<UISmoothSlider>();
        _text = widget.GetChild<UILabel>("TimeText");

        // Listens on the report so the bar reappears when a new target army arrives. The same
        // handler is removed in _DisposeInternal.
        Player.Current.Report.ActiveMarches.PropertyChanged += Report_OnPropertyChanged;
        UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        // Runs once at construction so a target army that already exists shows at once, without
        // waiting for a change event.
        Report_OnPropertyChanged();
    }

    public void OnUpdate()
    {
        // A hidden bar does no work. Only Report_OnPropertyChanged turns it back on.
        if (_progress.gameObject.activeSelf)
        {
            var curarmy = Player.Current.Report.ArmyToAttack;
            if (curarmy != null)
            {
                _progress.Target = 1f;
                // A zero total time counts as complete (1), which avoids dividing by zero.
                _progress.Value = curarmy.TotalTime > 0 ? (curarmy.ElapsedTime / curarmy.TotalTime) : 1f;
                // The slider runs from Value to Target on its own until this UTC moment, so it
                // moves between updates.
                _progress.TargetTime = DateTime.UtcNow.AddSeconds(curarmy.RemainingTime);
                _text.text = TextHelper.FormatLocalized("BattleTime", new object[] { TextHelper.FormatSeconds(curarmy.RemainingTime) });
            }
            else
            {
                _progress.gameObject.SetActive(false);
            }
        }
    }

    protected override void _DisposeInternal()
    {
        // Undoes both registrations made in the constructor, so the report no longer holds this
        // object.
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        Player.Current.Report.ActiveMarches.PropertyChanged -= Report_OnPropertyChanged;
    }

    private void Report_OnPropertyChanged()
    {
        if (Player.Current.Report.ArmyToAttack != null)
        {
            _progress.gameObject.SetActive(true);
            OnUpdate();
        }
    }

    /// <summary>
    /// Adapter from the standard PropertyChanged signature. Sender and property name are ignored,
    /// so any change triggers a refresh.
    /// </summary>
    private void Report_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        Report_OnPropertyChanged();
    }
}
