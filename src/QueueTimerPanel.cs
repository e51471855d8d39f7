/*
 * Shows one buff as an icon with a count badge and a progress slider, and is updated at the
 * UpdateManager's Second stage. SetCurrentItem stores the buff and calls Refresh, which sets icon,
 * name, colours and badge, picks active or cooldown mode and stores that mode's total duration.
 * OnUpdate then fills the slider from the remaining time against that duration and hides it when
 * neither state applies. If the slider was hidden and a state reappears, OnUpdate calls Refresh
 * again. Disposing unregisters the update callback and destroys the badge.
 */
using System;
using UnityEngine;
using Mineria.GUI;

public sealed class QueueTimerPanel : PrefabLabelControl, IUpdatable
{
    UISlider FlagSlider;
    UILabel BoostLabel;
    TimeSpan FlagDuration;
    BadgeCounter IconView;

    ItemInfo Buff;

    public QueueTimerPanel(GameObject parent)
        : base("guild_buff_icon", parent)
    {
        FlagSlider = UIObject.GetChild<UISlider>("status_region");
        BoostLabel = FlagSlider.GetChild<UILabel>("num_boost_pin");
        // Refresh replaces this with the buff or cooldown duration before the slider is shown, and
        // OnUpdate divides by it.
        FlagDuration = TimeSpan.FromSeconds(1);

        IconView = new BadgeCounter(this.UIObject.GetChild("icon_name"));

        Mineria.Utils.UpdateManager.RegisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
    }

    public ItemInfo GetCurrentItem()
    {
        return Buff;
    }

    public void SetCurrentItem(ItemInfo buff)
    {
        Buff = buff;
        Refresh();
    }

    public void OnUpdate()
    {
        DateTime now = ServerClock.GetServerNow();

        if (Player.Current.IsBuffActive(Buff.Id, now))
        {
            if (!FlagSlider.gameObject.activeSelf)
            {
                Refresh();  // the icon may have been deactivated, we must refresh
            }

            TimeSpan remaining = Player.Current.GetBuffRemaining(Buff.Id, now);


            // The slider shows the elapsed share: with a 3600 second duration and 900 seconds
            // left, the value is 0.75, and results outside 0 to 1 are clamped.
            FlagSlider.value = Mathf.Clamp01((float)(1.0 - (remaining.TotalSeconds / FlagDuration.TotalSeconds)));
            BoostLabel.text = TextHelper.FormatDuration(remaining);

        }
        else if (Player.Current.IsBuffOnCooldown(Buff.Id, now))
        {
            if (!FlagSlider.gameObject.activeSelf)
            {
                Refresh();
            }

            TimeSpan remaining = Player.Current.GetCooldownRemaining(Buff.Id, now);


            FlagSlider.value = Mathf.Clamp01((float)(1.0 - (remaining.TotalSeconds / FlagDuration.TotalSeconds)));
            BoostLabel.text = TextHelper.FormatDuration(remaining);

        }
        else
        {
            // With the buff neither active nor cooling down, the slider is hidden, so the next
            // tick in either state will go through Refresh again.
            FlagSlider.gameObject.SetActive(false);
        }
    }

    protected override void _DisposeInternal()
    {
        Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
        ResourceHelper.DestroyAndClear<BadgeCounter>(ref IconView);

        base._DisposeInternal();
    }

    void Refresh()
    {
        if (Buff != null)
        {
            SetPrefab(Buff.IconName);
            SetLabelText(Buff.Name.LimitLengthTo(15));

            var now = ServerClock.GetServerNow();

            if (Player.Current.IsBuffActive(Buff.Id, now))
            {
                // The slider is activated before OnUpdate runs below, so that call does not turn
                // around and call Refresh again.
                FlagSlider.gameObject.SetActive(true);

                if (!Buff.NoBoost)
                {
                    int boost = TimeSeriesHelper.GetIntAt(Player.Current.BuffBonus, Buff.Id);
                    UILabel noBoost = FlagSlider.GetChild<UILabel>("boost_name");
                    // The stored bonus is divided by 1000 for display, so 1500 shows as +1.5; a
                    // zero or negative bonus shows nothing.
                    noBoost.text = (boost > 0) ? TextHelper.FormatLocalized("+{0}", new object[] { boost / 1000.0f }) : string.Empty;
                }
                else
                {
                    FlagSlider.GetChild<UILabel>("boost_name").text = string.Empty;
                }

                FlagSlider.GetChild<UISprite>("active_icon").spriteName = "active_status_icon";
                FlagDuration = Player.Current.GetBuffDuration(Buff.Id);

                OnUpdate();
            }
            else if (Player.Current.IsBuffOnCooldown(Buff.Id, now))
            {
                FlagSlider.gameObject.SetActive(true);
                FlagSlider.GetChild<UILabel>("boost_name").text = Localization.Get("Buff_cooldown_term");
                FlagSlider.GetChild<UISprite>("active_icon").spriteName = "countdown_icon";

                FlagDuration = Player.Current.GetCooldownDuration(Buff.Id);
                OnUpdate();

            }
            else
            {
                FlagSlider.gameObject.SetActive(false);
            }

            // The badge count comes from the buff count in ResourceStock.Current, whatever state
            // the buff is in.
            IconView.SetBadgeCount(ResourceStock.Current.GetBuffCount(Buff.Id));

            if (!String.IsNullOrEmpty(Buff.Sprite))
            {
                //UI sprites
                UIObject.GetComponent<UISprite>().spriteName = Buff.Sprite;

                UISprite foreground = UIObject.GetChild<UISprite>("frame_sprite");
                foreground.color = (Color)Buff.BackgroundColor;

                //background of avatar
                Color av_color = (Color)Buff.BackgroundColor;
                // The frame keeps the colour's own alpha, while the avatar background is forced
                // fully opaque.
                av_color.a = 1.0f;

                UISprite av_back = UIObject.GetChild<UISprite>("av_back");
                av_back.color = av_color;
            }

        }
    }
}
