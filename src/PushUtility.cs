using System;

/// <summary>
/// The reminders' queue: QueuePush() clears every queued reminder, QueuePush(id, ...) queues one.
/// </summary>
public static class PushUtility
{
	public static void QueuePush()
	{
		LocalNotifications.ClearAll();
	}

	public static void QueuePush(string id, string message, DateTime time)
	{
		LocalNotifications.Schedule(id, message, time);
	}
}
