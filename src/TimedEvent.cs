/*
 * Event record received from the server, with its fields mapped by short string keys. Two offsets
 * from TimeOffsets narrow the raw Begin to End window: play starts Order seconds after Begin and
 * stops SortIndex seconds before End. That gives the phases Waiting, Active, Closed and Expired,
 * each tested against the server clock.
 */
using System;
using SH.Model;

public sealed class TimedEvent
{
    [StringKey("ID")]
    public string Id;

    [StringKey("A")]
    public string Name;

    [StringKey("B")]
    public DateTime Begin;

    [StringKey("C")]
    public DateTime End;

    [StringKey("F")]
    public int Priority;

    [StringKey("U")]
    public EventReward[] Rewards;

    [StringKey("V")]
    public LordInfoExtended[] Goals;

    [StringKey("W")]
    public GuildSummary[] Banners;

    [StringKey("X")]
    public ResourceRecord Schedule;

    [StringKey("Y")]
    public GameModeInfo TimeOffsets;

    [StringKey("Z")]
    public RecordData[] Prizes;

    [Singleton]
    public bool IsExpired
    {
        get
        {
            return End <= ServerClock.GetServerNow();
        }
    }

    [Singleton]
    public bool IsClosed
    {
        get
        {
            // Closed covers the gap between the narrowed end time and End itself; Expired starts
            // at End.
            return EndTime <= ServerClock.GetServerNow() && ServerClock.GetServerNow() < End;
        }
    }

    [Singleton]
    public bool IsActive
    {
        get
        {
            return StartTime <= ServerClock.GetServerNow() && ServerClock.GetServerNow() < EndTime;
        }
    }

    [Singleton]
    public bool IsWaiting
    {
        get
        {
            return ServerClock.GetServerNow() < StartTime;
        }
    }

    [Singleton]
    public DateTime StartTime
    {
        get
        {
            // Example: Begin at hour 0 with Order 3600 starts play at hour 1; End at hour 8 with
            // SortIndex 1800 stops it at 7:30. At 7:45 the event is Closed, and before hour 1 it
            // is Waiting.
            return Begin.AddSeconds(TimeOffsets.Order);
        }
    }

    [Singleton]
    public DateTime EndTime
    {
        get
        {
            return End.AddSeconds(TimeOffsets.SortIndex * -1);
        }
    }

    [Singleton]
    public TimeSpan LeadingPeriod
    {
        get
        {
            TimeSpan result = TimeSpan.Zero;
            // Zero unless Waiting, so it never goes negative.
            if (IsWaiting)
            {
                result = StartTime - ServerClock.GetServerNow();
            }
            return result;
        }
    }

    [Singleton]
    public TimeSpan RemainingPeriod
    {
        get
        {
            TimeSpan result = TimeSpan.Zero;
            // Zero outside the Active phase.
            if (IsActive)
            {
                result = EndTime - ServerClock.GetServerNow();
            }
            return result;
        }
    }

    public int GetRequiredPoints(RecordEntry from, RecordEntry to)
    {
        int result;
        if (TimeOffsets != null && TimeOffsets.Rules != null)
        {
            // Points still needed to move from one entry to another, never below 0; without rules
            // the result is 0.
            result = Math.Max(0, TimeOffsets.Rules.GetPoints(from) - TimeOffsets.Rules.GetPoints(to));
        }
        else
        {
            result = 0;
        }
        return result;
    }
}
