/*
 * Describes a time window that starts at StartTime, lasts DurationSeconds and, when RepeatSeconds
 * is positive, recurs every RepeatSeconds. The time methods read only those three fields; the rest
 * are serialized data keyed A to I.
 */
using System;

using Mineria.Data;

using UnityEngine;

public sealed class PeriodicWindow
{
    #region Methods
    #region Time
    /// <summary>
    /// Example: start 10:00, repeat 3600 and duration 600 at 12:05 give 7500 % 3600 = 300 seconds
    /// into the cycle, so the window began at 12:00 and ends at 12:10. Without a repeat, the end is
    /// simply StartTime plus the duration.
    /// </summary>
    public DateTime GetWindowEnd(DateTime tm)
    {
        DateTime result = StartTime;
        DateTime upper = StartTime.AddSeconds(DurationSeconds);
        if(RepeatSeconds > 0)
        {
            long elapsedTime = (long)(tm - StartTime).TotalSeconds;
            elapsedTime %= RepeatSeconds;

            result = tm.AddSeconds(-elapsedTime);
            upper = result.AddSeconds(DurationSeconds);
        }

        return upper;
    }

    /// <summary>
    /// Both ends are exclusive: the window is active only strictly after StartTime and strictly
    /// before the computed end.
    /// </summary>
    public bool IsActiveAt(DateTime tm)
    {
        bool result = false;
        if(tm > StartTime)
        {
            result = (tm < GetWindowEnd(tm));
        }
        return result;
    }
    #endregion
    #endregion

    #region Object fields
    [StringKey("A")]
    public string Key;
    [StringKey("B")]
    public DateTime StartTime;
    [StringKey("C")]
    public int DurationSeconds;
    [StringKey("D")]
    public int RepeatSeconds;
    [StringKey("E")]
    public int[] Days;
    [StringKey("F")]
    public string Label;
    [StringKey("G")]
    public string[] Tags;
    [StringKey("H")]
    public string Category;
    [StringKey("I")]
    public string Description;
    #endregion
}
