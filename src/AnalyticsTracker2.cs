/*
 * Builds analytics events for loading time, session time, purchases, account age and other game
 * values and sends them to Unity Analytics, while revenue and some milestone events also go to
 * AppsFlyer and Adjust. One shared instance comes from GetInstance. Every event name and parameter
 * key here is looked up in StringTable. Events that pass through SendCustomEvent reach Unity
 * Analytics only while the game settings check there passes, but the AppsFlyer, Adjust and
 * transaction calls go out without it. TrackLoadingStarted stamps the timer that
 * TrackLoadingFinished and ReportSessionTime measure from.
 */
using com.adjust.sdk;
using Mineria.Data;
using System;
using System.Collections.Generic;
using UnityEngine.Analytics;

public sealed class AnalyticsTracker2 : Mineria.Data.DisposableObject
{
    /// <summary>
    /// Holds Time.realtimeSinceStartup from the last TrackLoadingStarted call. It stays 0 until then, so
    /// reports measure from app start.
    /// </summary>
    private float timerStart = 0f;

    public AnalyticsTracker2()
    {
    }

    private static object syncRoot = new object();

    private static AnalyticsTracker2 instance = null;

    /// <summary>
    /// Lazily creates the shared instance. The outer null test skips the lock once the instance
    /// exists. The inner test, under syncRoot, stops two threads that both saw null from each
    /// creating an instance.
    /// </summary>
    public static AnalyticsTracker2 GetInstance()
    {
        if (instance == null)
        {
            lock (syncRoot)
            {
                if (instance == null)
                {
                    instance = new AnalyticsTracker2();
                }
            }
        }
        return instance;
    }

    protected override void _DisposeInternal()
    {
    }

    /// <summary>
    /// Gate for every Unity Analytics custom event built here. Nothing is sent while
    /// GameSettings2.Current is null or its MinimumGuildRank is 0, and such an event is dropped,
    /// not queued.
    /// </summary>
    private void SendCustomEvent(string eventName, System.Collections.Generic.IDictionary<string, object> data) {
        if (GameSettings2.Current != null && GameSettings2.Current.MinimumGuildRank != 0) {
            UnityEngine.Analytics.Analytics.CustomEvent(eventName, data);
        }
    }

    public void TrackToggle(bool enabled, int value) {
        string eventName = StringTable.GetString(-474622721);
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add(StringTable.GetString(-474622770), enabled);
        data.Add(StringTable.GetString(-474622759), value);
        SendCustomEvent(eventName, data);
    }

    /// <summary>
    /// Reports a purchase to AppsFlyer as a rich event of string values and to Adjust as an event
    /// with revenue. It does not go through SendCustomEvent, so it is sent whatever the game
    /// settings are.
    /// </summary>
    public void TrackRevenueEvent(string productId, int quantity, string currency, float amount) {
        System.Collections.Generic.Dictionary<string, string> values = new System.Collections.Generic.Dictionary<string, string>();
        values.Add(StringTable.GetString(-474622763), productId);
        // AppsFlyer takes only strings here, so quantity and amount are converted to text; amount
        // uses a format string from StringTable.
        values.Add(StringTable.GetString(-474622785), quantity.ToString());
        values.Add(StringTable.GetString(-474622845), currency);
        values.Add(StringTable.GetString(-474622831), amount.ToString(StringTable.GetString(-474622618)));
        // A fixed key with a fixed value, both from StringTable, added to every revenue event.
        values.Add(StringTable.GetString(-474622593), StringTable.GetString(-474622643));
        AppsFlyer.trackRichEvent(StringTable.GetString(-474622651), values);
        com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent(StringTable.GetString(-474622677));
        // Adjust gets the amount as given, without the text formatting used for AppsFlyer,
        // together with the currency code.
        adjustEvent.setRevenue(amount, currency);
        com.adjust.sdk.Adjust.trackEvent(adjustEvent);
    }

    /// <summary>
    /// Passes straight to the Unity Analytics transaction call, with no settings gate.
    /// </summary>
    public void TrackTransaction(string productId, decimal amount, string currency, string receipt, string signature) {
        UnityEngine.Analytics.Analytics.Transaction(productId, amount, currency, receipt, signature);
    }

    public void TrackPurchase(string productId, string currency, decimal amount, long level, System.TimeSpan accountAge, bool isFirst) {
        string eventName = StringTable.GetString(-474622684);
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add(StringTable.GetString(-474622666), productId);
        data.Add(StringTable.GetString(-474622717), currency);
        data.Add(StringTable.GetString(-474622701), amount);
        // Level is sent as text, a StringTable prefix followed by the number, so each level
        // arrives as its own category rather than as a numeric value.
        data.Add(StringTable.GetString(-474622481), StringTable.GetString(-474622467) + level);
        // Account age is sent as a bucket label from GetDaysBucket instead of a raw duration.
        data.Add(StringTable.GetString(-474622514), GetDaysBucket(accountAge));
        data.Add(StringTable.GetString(-474622510), isFirst);
        SendCustomEvent(eventName, data);
    }

    /// <summary>
    /// timerStart is not reset here, so a second call without a new TrackLoadingStarted measures
    /// from the same start and reports a larger value.
    /// </summary>
    public void TrackLoadingFinished() {
        string eventName = StringTable.GetString(-474622554);
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        // Real seconds since TrackLoadingStarted, not affected by Time.timeScale.
        data.Add(StringTable.GetString(-474622543), UnityEngine.Time.realtimeSinceStartup - timerStart);
        SendCustomEvent(eventName, data);
    }

    public void TrackLoadingStarted() {
        timerStart = UnityEngine.Time.realtimeSinceStartup;
    }

    /// <summary>
    /// Uses the same timerStart as loading. After TrackLoadingStarted has run, this measures from
    /// the last loading start, not from app start. Example: loading started at 12 s and this runs
    /// at 300 s, so it sends 288.
    /// </summary>
    public void ReportSessionTime() {
        string eventName = StringTable.GetString(-474622580);
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add(StringTable.GetString(-474622543), UnityEngine.Time.realtimeSinceStartup - timerStart);
        SendCustomEvent(eventName, data);
    }

    /// <summary>
    /// Sends the same level text and account-age bucket as TrackPurchase, under its own event name.
    /// </summary>
    public void TrackDuration(long level, System.TimeSpan accountAge) {
        string eventName = StringTable.GetString(-474622481);
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add(StringTable.GetString(-474622568), StringTable.GetString(-474622467) + level);
        data.Add(StringTable.GetString(-474622514), GetDaysBucket(accountAge));
        SendCustomEvent(eventName, data);
    }

    /// <summary>
    /// The index is sent as text, a StringTable prefix plus the number, alongside the status
    /// string.
    /// </summary>
    public void TrackStatus(int index, string status) {
        string eventName = StringTable.GetString(-474622572);
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add(StringTable.GetString(-474622362), StringTable.GetString(-474622339) + index);
        data.Add(StringTable.GetString(-474622391), status);
        SendCustomEvent(eventName, data);
    }

    /// <summary>
    /// Same keys and value format as TrackStatus; only the event name differs, so the two can be
    /// told apart only by event name.
    /// </summary>
    public void TrackCounter(int index, string status) {
        string eventName = StringTable.GetString(-474622396);
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add(StringTable.GetString(-474622362), StringTable.GetString(-474622339) + index);
        data.Add(StringTable.GetString(-474622391), status);
        SendCustomEvent(eventName, data);
    }

    public void TrackValue(long value) {
        string eventName = StringTable.GetString(-474622378);
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add(StringTable.GetString(-474622759), value);
        SendCustomEvent(eventName, data);
    }

    /// <summary>
    /// Sends the account-age bucket to Unity Analytics through the settings gate. It then sends an
    /// Adjust event with no parameters, which goes out regardless of that gate.
    /// </summary>
    public void TrackSpan(System.TimeSpan accountAge) {
        string eventName = StringTable.GetString(-474622429);
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add(StringTable.GetString(-474622514), GetDaysBucket(accountAge));
        SendCustomEvent(eventName, data);
        com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent(StringTable.GetString(-474622416));
        com.adjust.sdk.Adjust.trackEvent(adjustEvent);
    }

    /// <summary>
    /// Same two-step pattern as TrackSpan, with different event names for each service.
    /// </summary>
    public void TrackElapsedSpan(System.TimeSpan accountAge) {
        string eventName = StringTable.GetString(-474622451);
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add(StringTable.GetString(-474622514), GetDaysBucket(accountAge));
        SendCustomEvent(eventName, data);
        com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent(StringTable.GetString(-474622436));
        com.adjust.sdk.Adjust.trackEvent(adjustEvent);
    }

    /// <summary>
    /// Turns an age into a label using whole days, because TimeSpan.Days drops the hours. Under 7
    /// days the label is the day count plus a suffix, so each of the first days gets its own label.
    /// The ranges 7 to 13, 14 to 30 and over 30 days share one fixed label each. Examples: 3 days
    /// 20 hours gives 3 plus the suffix, 13 days gives the second label, exactly 30 days the third
    /// and 31 days the fourth. A negative span gives a negative count with the suffix.
    /// </summary>
    private string GetDaysBucket(System.TimeSpan span) {
        string bucket;
        int days = span.Days;
        if (days < 7) {
            bucket = string.Concat(days, StringTable.GetString(-474622231));
        } else if (days < 14) {
            bucket = StringTable.GetString(-474622235);
        } else if (days <= 30) {
            bucket = StringTable.GetString(-474622219);
        } else {
            bucket = StringTable.GetString(-474622246);
        }
        return bucket;
    }

    /// <summary>
    /// Sends three doubles under three fixed keys, as numbers rather than text.
    /// </summary>
    public void TrackMeasurements(double first, double second, double third) {
        string eventName = StringTable.GetString(-474622251);
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add(StringTable.GetString(-474622297), first);
        data.Add(StringTable.GetString(-474622288), second);
        data.Add(StringTable.GetString(-474622323), third);
        SendCustomEvent(eventName, data);
    }

    /// <summary>
    /// The index goes as text with a prefix taken from a different StringTable entry than the one
    /// TrackStatus uses.
    /// </summary>
    public void TrackIndex(int index) {
        string eventName = StringTable.GetString(-474622305);
        System.Collections.Generic.Dictionary<string, object> data = new System.Collections.Generic.Dictionary<string, object>();
        data.Add(StringTable.GetString(-474622098), StringTable.GetString(-474622086) + index);
        SendCustomEvent(eventName, data);
    }
}
