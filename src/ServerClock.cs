using Mineria.Utils;
using System;

/// <summary>
/// Converts between local time and server time.
/// </summary>
public sealed class ServerClock
{
    /// <summary>
    /// Holds the offset to the server time in milliseconds.
    /// </summary>
    private static double offset;

    /// <summary>
    /// Returns the offset to the server time in milliseconds.
    /// </summary>
    public static double GetOffset()
    {
        return offset;
    }

    /// <summary>
    /// Sets the offset to the server time in milliseconds.
    /// </summary>
    /// <param name="value">The new offset.</param>
    public static void SetOffset(double value)
    {
        if (offset != value)
        {
            offset = value;
        }
    }

    /// <summary>
    /// Returns the game time of the update manager.
    /// </summary>
    public static float GetGameTime()
    {
        return UpdateManager.GameTime;
    }

    /// <summary>
    /// Returns the current server time.
    /// </summary>
    public static DateTime GetServerNow()
    {
        // Server time is UTC now shifted by the offset in milliseconds, so an offset of 1500 puts
        // the server 1.5 seconds ahead.
        return DateTime.UtcNow.AddMilliseconds(offset);
    }

    /// <summary>
    /// Converts a local time to server time.
    /// </summary>
    /// <param name="time">The local time.</param>
    public static DateTime ToServerTime(DateTime time)
    {
        // The input is turned into UTC first so that local and UTC inputs give the same server
        // time.
        return time.ToUniversalTime().AddMilliseconds(offset);
    }

    /// <summary>
    /// Converts a server time to local time.
    /// </summary>
    /// <param name="time">The server time.</param>
    public static DateTime FromServerTime(DateTime time)
    {
        // Reverses ToServerTime: the offset is removed before converting to local time.
        return time.AddMilliseconds(-offset).ToLocalTime();
    }

    /// <summary>
    /// Returns whether both times fall on the same day of the year.
    /// </summary>
    /// <param name="first">The first time.</param>
    /// <param name="second">The second time.</param>
    public static bool IsSameDay(DateTime first, DateTime second)
    {
        // Compares only the day of the year, so the same date in two different years counts as the
        // same day.
        return first.DayOfYear == second.DayOfYear;
    }
}
