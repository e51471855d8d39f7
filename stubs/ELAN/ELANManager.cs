// Stand-in for the local notification plugin's ELANManager: notifications are kept in memory and never shown.
using System.Collections.Generic;

public static class ELANManager
{
	/// <summary>
	/// The scheduled notifications by ID.
	/// </summary>
	public static readonly Dictionary<int, ELANNotification> Scheduled = new Dictionary<int, ELANNotification>();

	public static void sendParametrizedNotification(ELANNotification notification)
	{
		Scheduled[notification.ID] = notification;
	}

	public static void CancelLocalNotification(int id)
	{
		Scheduled.Remove(id);
	}

	public static void CancelAllNotifications()
	{
		Scheduled.Clear();
	}

	public static void setForeground(bool foreground)
	{
	}
}
