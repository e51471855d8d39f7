/// <summary>
/// Rotates a fading countdown label through the cached timed events, posts a colored notice when an
/// event becomes active or stops being active, and swaps a banner prefab for the highest-count
/// scheduled event. The constructor seeds the announced set and runs one update before registering
/// with UpdateManager at the Second stage. After that, each OnUpdate reads
/// EventStatCache.Instance.Events again. Dispose must be called to unregister the callback.
/// </summary>
public sealed class EventBanner : System.IDisposable, IUpdatable {
    private Mineria.GUI.UILabelFadeAnimation fadeAnimation;
    private int currentIndex;
    private float lastSwitchTime;
    private System.Collections.Generic.HashSet<string> announcedEventIds;
    private Mineria.GUI.UIPrefabLoader prefabLoader;
    private UnityEngine.GameObject defaultIcon;
    public EventBanner(UnityEngine.GameObject root) {
        fadeAnimation = root.GetComponent<Mineria.GUI.UILabelFadeAnimation>();
        // The minimum float makes the first OnUpdate pass the elapsed-time test, so a countdown is
        // picked at once.
        lastSwitchTime = float.MinValue;
        announcedEventIds = new System.Collections.Generic.HashSet<string>();
        prefabLoader = root.GetComponent<Mineria.GUI.UIPrefabLoader>();
        defaultIcon = MineriaExtensions.GetChild(root, StringTable.igx(-474635681));
        // Events that are already active when the banner is built are marked announced here, so
        // they never get a start notice.
        if (EventStatCache.Instance.Events != null) {
            foreach (TimedEvent timedEvent in EventStatCache.Instance.Events) {
                if (timedEvent.IsActive) {
                    announcedEventIds.Add(timedEvent.Id);
                }
            }
        }
        OnUpdate();
        Mineria.Utils.UpdateManager.RegisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
    }
    public void OnUpdate() {
        // A switch is allowed only after twice a full cycle (display, fade in, fade out) has
        // passed; for example 3 + 0.5 + 0.5 seconds gives 8 seconds.
        if (UnityEngine.Time.time - lastSwitchTime > (fadeAnimation.DisplaySeconds + fadeAnimation.FadeInSeconds + fadeAnimation.FadeOutSeconds) * 2f) {
            // Requiring Label2 alpha 0 makes the text change only while that label is invisible.
            if (fadeAnimation.Label2.color.a == 0f && EventStatCache.Instance.Events != null && EventStatCache.Instance.Events.Length > 0) {
                for (int i = 0; i < EventStatCache.Instance.Events.Length; i++) {
                    // Steps forward cyclically and stops at the first event with time remaining.
                    // With 3 events, index 0 and event 1 at zero, it lands on 2. If none has time
                    // left, the loop ends after Length steps, back on the starting index.
                    currentIndex = (currentIndex + 1) % EventStatCache.Instance.Events.Length;
                    if (EventStatCache.Instance.Events[currentIndex].RemainingPeriod != System.TimeSpan.Zero) {
                        break;
                    }
                }
                lastSwitchTime = UnityEngine.Time.time;
            }
        }
        TimedEvent displayedEvent = null;
        // This bounds check is needed because the array can shrink between calls and leave
        // currentIndex past its end.
        if (EventStatCache.Instance.Events != null && currentIndex < EventStatCache.Instance.Events.Length) {
            displayedEvent = EventStatCache.Instance.Events[currentIndex];
        }
        if (displayedEvent != null && displayedEvent.RemainingPeriod != System.TimeSpan.Zero) {
            fadeAnimation.Pause = false;
            fadeAnimation.Label2.text = TextHelper.FormatDuration(displayedEvent.RemainingPeriod);
        } else {
            // The animation pauses when there is no event at the index or its remaining time is
            // zero.
            fadeAnimation.Pause = true;
        }
        if (EventStatCache.Instance.Events != null) {
            ResourceRecord bannerRecord = null;
            foreach (TimedEvent timedEvent in EventStatCache.Instance.Events) {
                if (timedEvent.IsActive) {
                    if (!announcedEventIds.Contains(timedEvent.Id)) {
                        announcedEventIds.Add(timedEvent.Id);
                        System.DateTime now = ServerClock.GetServerNow();
                        // A start notice appears only if the event began less than TimeOffsets.Order
                        // plus 5 seconds ago. An event noticed later is marked announced but stays
                        // silent.
                        if ((now - timedEvent.Begin).TotalSeconds < timedEvent.TimeOffsets.Order + 5) {
                            NoticeDialog.ShowColoredNotice(Localization.Get(StringTable.igx(-474640047)), timedEvent.TimeOffsets.Name, GameViewHelper.GetGoldColor());
                        }
                    }
                } else if (announcedEventIds.Contains(timedEvent.Id)) {
                    // An event that was announced and is now inactive gets one gray end notice.
                    // Removing its id lets it be announced again if it becomes active later.
                    announcedEventIds.Remove(timedEvent.Id);
                    NoticeDialog.ShowColoredNotice(Localization.Get(StringTable.igx(-474640077)), timedEvent.TimeOffsets.Name, GameViewHelper.GetLightGrayColor());
                }
                // Among waiting or active events whose Schedule has a Category, the one with the
                // largest Schedule.Count wins. Because of the strict less-than, a tie keeps the
                // earlier event.
                if (timedEvent.IsWaiting || timedEvent.IsActive) {
                    if (timedEvent.Schedule != null && !string.IsNullOrEmpty(timedEvent.Schedule.Category)) {
                        if (bannerRecord == null || bannerRecord.Count < timedEvent.Schedule.Count) {
                            bannerRecord = timedEvent.Schedule;
                        }
                    }
                }
            }
            if (bannerRecord != null && !string.IsNullOrEmpty(bannerRecord.Category)) {
                // The activeSelf checks skip SetActive calls when the state already matches.
                if (defaultIcon.activeSelf) {
                    defaultIcon.SetActive(false);
                }
                prefabLoader.Prefab = bannerRecord.Category;
            } else {
                if (!defaultIcon.activeSelf) {
                    defaultIcon.SetActive(true);
                }
                // With no qualifying schedule the default icon is shown and the loader is cleared.
                // The icon section is skipped entirely when Events is null.
                prefabLoader.Prefab = null;
            }
        }
    }
    /// <summary>
    /// This must be called to stop the per-update callback that the constructor registered.
    /// </summary>
    public void Dispose() {
        Mineria.Utils.UpdateManager.UnregisterCallback(this, Mineria.Utils.UpdateManager.UpdateStage.Second);
    }
}
