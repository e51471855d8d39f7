/*
 * A preferences panel with one switch for each notification flag (1, 8 and 64), each found under a
 * child named Toggle_ plus the flag. A click flips the flag on the current player, redraws the
 * switch, updates push settings and sends the full notification setting to the server.
 */
using System;

using Mineria.GUI;

using UnityEngine;

using Object = UnityEngine.Object;

public sealed class NotificationToggle :UIControl {

    /// <summary>
    /// The reminder options: buildings and training, buffs, armies.
    /// </summary>
    static readonly int[] Options = { 1, 8, 64 };

    public NotificationToggle(GameObject parent) : base("Prefs_Notifications", parent) {
        foreach (int option in Options) {
            // Each click handler captures its own copy of the flag.
            int flag = option;
            GameObject row = UIObject.GetChild("Toggle_" + flag);
            OnToggle(row, Player.Current.HasNotificationFlag(flag));
            row.GetEventListener().onClick = go => OnToggle(go, flag);
        }
    }
    
    void OnToggle(GameObject sender, int option) {
        // Without a push registration a warning is shown, but the toggle still goes ahead.
        if (!PushNotificationService.HasRegistrationId()) {
            ConfirmDialog2.CreateConfirmDialog( Localization.Get("tips_switchoffWarning"),
                    Localization.Get("tips_forgetAccountWarning") );
            if (PushNotificationService.IsRegistrationOptedOut()) {
                PushNotificationService.SaveRegistrationId(null);
            }
        }
        Player.Current.SetNotificationFlag(option, !Player.Current.HasNotificationFlag(option));
        OnToggle(sender, Player.Current.HasNotificationFlag(option));
        // Push is disabled according to the flag just toggled alone.
        PushNotificationService.SetPushDisabled(!Player.Current.HasNotificationFlag(option));
        GuildRankRequest request = new GuildRankRequest();
        AccountRequestBody notificationSetting = new AccountRequestBody();
        notificationSetting.SetNotificationSetting(Player.Current.NotificationSetting);
        request.WithRequest(notificationSetting);
    }

    /// <summary>
    /// Draws the switch: one sprite and x = 40 for on, another sprite and x = -40 for off.
    /// </summary>
    void OnToggle(GameObject sender, bool on) {
        var sprite = sender.GetChild<UISprite>("SpriteSwitch") as UISprite;
        sprite.spriteName = on ? StringTable.igx(-474647002) : StringTable.igx(-474646991);
        sprite.transform.localPosition = new UnityEngine.Vector3(on ? 40 : -40, sprite.transform.localPosition.y, sprite.transform.localPosition.z);
    }
}
