/*
 * Drives a report badge that shows the current player's unread owned-army count and hides its
 * whole container while the recalling list is empty. The constructor subscribes to the player's
 * report property changes and fills the badge at once. Only an OwnedArmiesUnreadCount change
 * triggers a refresh. Disposal removes the subscription and clears the references. Clicking the
 * badge opens the army report dialog for the current player.
 */
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed class ReportBadge : DisposableObject
{
    GameObject containerObject;
    UILabel numLabel;
    UISprite badgeSprite;

    static UIEventListener.VoidDelegate _IconAction;

    public ReportBadge(GameObject obj)
    {
        containerObject = obj;
        numLabel = containerObject.GetChild<UILabel>("Num");
        badgeSprite = containerObject.GetChild<UISprite>("BadgeBg");

        UIEventListener evt = containerObject.GetEventListener();
        // The click delegate is static and created only once, so every badge shares the same
        // handler.
        if (_IconAction == null)
        {
            _IconAction = OnIconClick;
        }
        evt.onClick = _IconAction;

        Player.Current.Report.PropertyChanged += OnPlayerPropertyChanged;
        UpdateInfo();
    }

    public bool IsVisible()
    {
        return containerObject.activeSelf;
    }

    public void SetVisible(bool value)
    {
        containerObject.SetActive(value);
    }

    void OnPlayerPropertyChanged(object sender, PropertyChangedEventArgs ea)
    {
        if (new PropertyNameCollection(ea).Contains("OwnedArmiesUnreadCount"))
        {
            UpdateInfo();
        }
    }

    void UpdateInfo()
    {
        // A count of 3 shows both label and background with the text 3; at 0 both hide, while the
        // container's own visibility is set separately below.
        if (Player.Current.Report.OwnedArmiesUnreadCount > 0)
        {
            numLabel.gameObject.SetActive(true);
            badgeSprite.gameObject.SetActive(true);
            numLabel.text = Player.Current.Report.OwnedArmiesUnreadCount.ToString();
        }
        else
        {
            numLabel.gameObject.SetActive(false);
            badgeSprite.gameObject.SetActive(false);
        }
        SetVisible(Player.Current.Report.RecallingList.Count > 0);
    }

    protected override void _DisposeInternal()
    {
        Player.Current.Report.PropertyChanged -= OnPlayerPropertyChanged;

        containerObject = null;
        numLabel = null;
        badgeSprite = null;
    }

    static void OnIconClick(GameObject obj)
    {
        ArmyReportDialog.ShowDialog(Player.Current);
    }
}
