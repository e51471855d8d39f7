/// <summary>
/// A kingdom reward row of a timed event (TimedEvent.Rewards), shown in the event's kingdom list
/// like its prizes; the client reads none of its fields.
/// </summary>
public sealed class EventReward
{
}
