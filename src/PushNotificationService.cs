/*
 * Rebuilds the device's scheduled local notifications from the current player's buildings,
 * research, training, marching armies and buffs. It also registers the device for remote push and
 * uploads the registration id to the server. RefreshNotifications clears every scheduled
 * notification, then each Update method schedules again, gated on the tutorial state and a player
 * notification flag. An instance created for a player outside the tutorial starts push
 * registration and polls once a second until one upload completes. It restarts that when a watched
 * player property changes, and disposal stops both.
 */
using System;
using Mineria.Data;
using Mineria.Network;
using Mineria.Utils;
using SH.Model;
using UnityEngine;

public sealed class PushNotificationService : DisposableObject, IUpdatable
{
    /// <summary>
    /// Player whose property changes restart registration.
    /// </summary>
    private Player _warInfo;
    /// <summary>
    /// True while an upload is pending, so the per-second poll sends at most one request at a time.
    /// </summary>
    private bool _uploadingPushToken;
    /// <summary>
    /// Platform sent alongside the id, as the enum member's name.
    /// </summary>
    private PushPlatform _system;
    
    public PushNotificationService(Player warInfo)
    {
        _warInfo = warInfo;
        // A null player or a tutorial player gets no subscription and no registration.
        if (_warInfo != null && !_warInfo.Continent.IsTutorial)
        {
            _warInfo.PropertyChanged += OnWarPropertyChanged;
            Initialize();
        }
    }
    
    private static string GeneratePushID(string tag, string value)
    {
        // A null or empty value leaves just the tag.
        string result = tag;
        if (!string.IsNullOrEmpty(value))
        {
            result += value;
        }
        return result;
    }
    
    private static string GeneratePushID(string tag, string value, int maxLength)
    {
        // Keeps the tail of value so the result fits maxLength. For example, a 3-char tag, a
        // 10-char value and a max of 8 give 3 + 10 = 13, so value is cut from index 5 and the
        // result has 8 chars.
        string result = tag;
        if (result.Length + value.Length <= maxLength)
        {
            result += value;
        }
        else
        {
            result += value.Substring(result.Length + value.Length - maxLength);
        }
        return result;
    }
    
    private static void UpdateBuildingNotificaions()
    {
        if (Player.Current != null && Player.Current.MainCity != null && Player.Current.Continent != null && !Player.Current.Continent.IsTutorial && Player.Current.HasNotificationFlag(1))
        {
            System.DateTime utcNow = ServerClock.GetServerNow();
            foreach (Building building in Player.Current.MainCity.buildings)
            {
                // Only buildings in state 0 whose upgrade ends in the future get an upgrade
                // reminder, timed at the upgrade end.
                if (building.State == 0L && building.UpgradeReady > utcNow)
                {
                    string message = string.Empty;
                    // Category 3 uses a message with only the name; other categories also show the
                    // next level, Level + 1.
                    if (building.Info.Category == 3)
                    {
                        message = string.Format(Localization.Get(StringTable.Get(-474626809)), building.Info.Name);
                    }
                    else
                    {
                        message = string.Format(Localization.Get(StringTable.Get(-474626591)), building.Info.Name, building.Level + 1L);
                    }
                    // The id carries the building id, giving one upgrade reminder per building.
                    LocalNotifications.Schedule(PushNotificationService.GeneratePushID(StringTable.Get(-474626621), building.BuildingId.ToString(StringTable.Get(-474620922))), message, building.UpgradeReady);
                }
                // An active troop boost adds a second reminder for the boost's end, under its own
                // id prefix.
                if (building.IsTroopBoostActive(utcNow))
                {
                    LocalNotifications.Schedule(PushNotificationService.GeneratePushID(StringTable.Get(-474626600), building.BuildingId.ToString(StringTable.Get(-474620922))), Localization.Format(StringTable.Get(-474626607), new object[]
                    {
                        building.Info.Name
                    }), building.TroopBoostEnd);
                }
            }
        }
    }
    
    private static void UpdateBuffNotifications()
    {
        if (Player.Current != null && Player.Current.Continent != null && !Player.Current.Continent.IsTutorial && Player.Current.HasNotificationFlag(8) && Player.Current.Buffs != null)
        {
            for (int i = 0; i < Player.Current.Buffs.Length; i++)
            {
                // The reminder fires ten minutes before expiry and is only set while that moment
                // is still ahead. Expiry in 30 minutes fires in 20; expiry in 5 minutes is
                // skipped.
                if (ServerClock.GetServerNow().AddMinutes(10.0) < Player.Current.Buffs[i])
                {
                    LocalNotifications.Schedule(PushNotificationService.GeneratePushID(StringTable.Get(-474626625), i.ToString()), TextHelper.FormatLocalized(StringTable.Get(-474626636), new object[]
                    {
                        ItemInfo.GetById(i).Name
                    }), Player.Current.Buffs[i].AddMinutes(-10.0));
                }
            }
        }
    }
    
    private static void UpdateTechnologyNotifications()
    {
        if (Player.Current != null && Player.Current.Continent != null && !Player.Current.Continent.IsTutorial && Player.Current.HasNotificationFlag(1))
        {
            BuildingSlot technologyInResearch = Player.Current.TechnologyInResearch;
            if (technologyInResearch != null)
            {
                string message = string.Format(Localization.Get(StringTable.Get(-474626668)), technologyInResearch.Info.Name, technologyInResearch.Level + 1);
                // A fixed id, so at most one research reminder exists.
                LocalNotifications.Schedule(StringTable.Get(-474626446), message, technologyInResearch.UpgradeReady);
            }
        }
    }
    
    private static void UpdateResourceNotifications()
    {
        if (Player.Current != null && Player.Current.MainCity != null && Player.Current.Continent != null && !Player.Current.Continent.IsTutorial && Player.Current.HasNotificationFlag(1))
        {
            System.DateTime utcNow = ServerClock.GetServerNow();
            double val = 0.0;
            double val2 = 0.0;
            foreach (Building building in Player.Current.MainCity.buildings)
            {
                // Among buildings of width 2, tracks the longest remaining training time,
                // separately for id 17 and for all others. For example, two others at 300 s and
                // 900 s give one reminder 900 s from now.
                if (building.Info.Width == 2)
                {
                    double secondsRemaining = building.GetTrainingSeconds(utcNow);
                    if (building.Info.Id != 17 && secondsRemaining > val)
                    {
                        val = secondsRemaining;
                    }
                    if (building.Info.Id == 17 && secondsRemaining > val2)
                    {
                        val2 = secondsRemaining;
                    }
                }
            }
            // Zero means nothing in that group is training, so no reminder is set.
            if (val > 0.0)
            {
                LocalNotifications.Schedule(StringTable.Get(-474626483), Localization.Get(StringTable.Get(-474626471)), utcNow.AddSeconds(val));
            }
            if (val2 > 0.0)
            {
                LocalNotifications.Schedule(StringTable.Get(-474626523), Localization.Get(StringTable.Get(-474626511)), utcNow.AddSeconds(val2));
            }
        }
    }
    
    private static void UpdateTroopNotifications()
    {
        if (Player.Current != null && Player.Current.MainCity != null && Player.Current.Continent != null && !Player.Current.Continent.IsTutorial && Player.Current.HasNotificationFlag(64))
        {
            ObservableList<Army> marchingArmies = Player.Current.Report.MarchingArmies;
            for (int i = 0; i < marchingArmies.Count; i++)
            {
                Army army = marchingArmies[i];
                // Only marching armies count, and each id is built from the army id, so there is
                // one reminder per army.
                if (army.IsMarching)
                {
                    // State 5 gets its own message regardless of target.
                    if (army.State == 5)
                    {
                        LocalNotifications.Schedule(PushNotificationService.GeneratePushID(StringTable.Get(-474621541), army.ArmyID), Localization.Get(StringTable.Get(-474626532)), army.OperationReady);
                    }
                    else if (army.Target.Type != 8 || army.Target.IsOwnedByGuildMember(Player.Current))
                    {
                        if (Player.Current.MainCity.Id == army.Target.CityID)
                        {
                            // Toward the player's own main city, a reminder is set only when the
                            // army carries no crystal, mithril or gold.
                            if (army.Crystal == 0L && army.Mithril == 0L && army.Gold == 0L)
                            {
                                LocalNotifications.Schedule(PushNotificationService.GeneratePushID(StringTable.Get(-474621541), army.ArmyID), string.Format(Localization.Get(StringTable.Get(-474626312)), army.Name), army.OperationReady);
                            }
                        }
                        else
                        {
                            LocalNotifications.Schedule(PushNotificationService.GeneratePushID(StringTable.Get(-474621541), army.ArmyID), string.Format(Localization.Get(StringTable.Get(-474626367)), army.Name), army.OperationReady);
                        }
                    }
                }
            }
        }
    }
    
    public static void ClearNotifications()
    {
        LocalNotifications.ClearAll();
    }
    
    public static void RefreshNotifications()
    {
        // Clearing first drops reminders whose events are gone, so calling this again gives the
        // same set.
        LocalNotifications.ClearAll();
        PushNotificationService.UpdateBuildingNotificaions();
        PushNotificationService.UpdateResourceNotifications();
        PushNotificationService.UpdateTechnologyNotifications();
        PushNotificationService.UpdateTroopNotifications();
        PushNotificationService.UpdateBuffNotifications();
    }
    
    protected override void _DisposeInternal()
    {
        // Stops polling and unsubscribes, so the player's event no longer references this
        // instance.
        UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
        if (_warInfo != null)
        {
            _warInfo.PropertyChanged -= OnWarPropertyChanged;
        }
    }
    
    private void OnWarPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        PropertyNameCollection propertyNameCollection = new PropertyNameCollection(args);
        if (propertyNameCollection.Contains(new object[]
        {
            StringTable.Get(-474626391)
        }))
        {
            // A change to the watched property restarts registration and polling.
            Initialize();
        }
    }
    
    public static bool HasRegistrationId()
    {
        return !string.IsNullOrEmpty(GetRegistrationId());
    }
    
    public static bool IsRegistrationOptedOut()
    {
        // Opt-out is a reserved value stored under the same key as the id, which GetRegistrationId
        // reports as null.
        return PlayerPrefs.GetString(StringTable.Get(-474626377), null) == StringTable.Get(-474626410);
    }

    public static bool IsPushDisabled()
    {
        // Stored as an int with 1 meaning disabled; a missing key reads as enabled.
        return PlayerPrefs.GetInt(StringTable.Get(-474626179), 0) == 1;
    }

    public static void SetPushDisabled(bool isPushDisabled)
    {
        PlayerPrefs.SetInt(StringTable.Get(-474626179), isPushDisabled ? 1 : 0);
        PlayerPrefs.Save();
    }
    
    public static string GetRegistrationId()
    {
        string text = PlayerPrefs.GetString(StringTable.Get(-474626377), null);
        if (text == StringTable.Get(-474626410))
        {
            text = null;
        }
        return text;
    }
    
    public static void SaveRegistrationId(string regId)
    {
        PlayerPrefs.SetString(StringTable.Get(-474626377), regId);
        // With a usable id, push not disabled and the setting at 0, the setting becomes 31 and a
        // request carrying it is built.
        if (HasRegistrationId() && !IsPushDisabled() && Player.Current.NotificationSetting == 0)
        {
            Player.Current.NotificationSetting = 31;
            GuildRankRequest message = new GuildRankRequest();
            AccountRequestBody request = new AccountRequestBody();
            request.Init(Player.Current.NotificationSetting);
            message.WithRequest(request);
        }
    }

    private void TurnOffNotification()
    {
        Player.Current.NotificationSetting = 0;
        GuildRankRequest message = new GuildRankRequest();
        AccountRequestBody request = new AccountRequestBody();
        // Same request shape as in SaveRegistrationId, carrying the setting 0.
        request.Init(Player.Current.NotificationSetting);
        message.WithRequest(request);
    }
    
    private void Initialize()
    {
        if (!IsRegistrationOptedOut())
        {
            _system = PushPlatform.XIAOMI;
            // Starts registration with the push SDK; OnUpdate reads the id later, since nothing is
            // returned here.
            MiPush.registerPush(StringTable.Get(-474626221), StringTable.Get(-474626247));
            // Unregistering first means repeated calls leave a single callback.
            UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
            UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
        }
    }
    
    public void OnUpdate()
    {
        if (!_isDisposed && !_uploadingPushToken)
        {
            // Polls until the SDK returns an id, then uploads it once.
            string regId = MiPush.getRegId();
            if (!string.IsNullOrEmpty(regId))
            {
                _uploadingPushToken = true;

                ServerRequest<PlayerActionRequest, CityOverviewResponse> request = new ArmyInfoRequest().WithRequest(new PlayerActionRequest
                {
                    Platform = _system.ToString(),
                    Region = regId
                });
                ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback callback = delegate(CityOverviewResponse response, ManagedSocket socket)
                {
                    if (BaseResponse.SUCCESS(response))
                    {
                        // The id is saved locally only on success. Either way the flag clears and
                        // polling stops, so a failed upload is not retried until Initialize runs
                        // again.
                        PlayerPrefs.SetString(StringTable.Get(-474626377), regId);
                    }
                    _uploadingPushToken = false;
                    UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
                };
                request.SetDeferredHandler(request.GetDeferredHandler() + callback);
            }
        }
    }

    private void OnPushTokenRegistered(string token)
    {
        ServerRequest<PlayerActionRequest, CityOverviewResponse> request = new ArmyInfoRequest().WithRequest(new PlayerActionRequest
        {
            Platform = _system.ToString(),
            Region = token
        });
        ServerRequest<PlayerActionRequest, CityOverviewResponse>.ResponseCallback callback = delegate(CityOverviewResponse response, ManagedSocket socket)
        {
        };
        request.SetDeferredHandler(request.GetDeferredHandler() + callback);
        // The handler removes itself after one token, so only the first token is sent.
        Prime31.GoogleCloudMessagingManager.registrationSucceededEvent -= OnPushTokenRegistered;
    }
    
    private void OnRemoteNotification(string text)
    {
        // Any remote notification sets the player's setting to 0.
        this.TurnOffNotification();
    }

    /// <summary>
    /// ToString sends the member name, so renaming members changes the platform string the server
    /// receives.
    /// </summary>
    public enum PushPlatform
    {
        APNS = 0,
        APNS_SANDBOX = 1,
        ADM = 2,
        GCM = 3,
        BAIDU = 4,
        WNS = 5,
        MPNS = 6,
        XIAOMI = 7
    }
}
