/*
 * Schedules and cancels local notifications through ELANManager and keeps a map of pending ones by
 * id, so they can later be cancelled by exact id or by id prefix. Scheduling an id that is already
 * pending replaces it.
 */
using System;
using System.Resources;
using System.Collections.Generic;

public static class LocalNotifications
{
	#region DICTIONARIES

	public static Dictionary<string, LocalNotificationData>	PendingNotifications		= new Dictionary<string, LocalNotificationData>();

    #endregion DICTIONARIES

	#region CANCEL

	public static void ClearAll()
	{
		ELANManager.CancelAllNotifications();
		PendingNotifications.Clear();

		Reset();
	}

	public static void Reset()
	{
	}

	#endregion CANCEL

	#region PARAMETRIED

	public static void Schedule(string id, string message, DateTime time)
	{
		LocalNotificationData	tNotification	= new LocalNotificationData();
		
		tNotification.idSource		= id;
		tNotification.soundName		= "NTF_TXT_LIFESPAN";
		tNotification.badgeCount	= 1;
		tNotification.message		= message;
		// The fire date is converted from server time before the comparison with DateTime.Now in
		// CancelNotification.
		tNotification.fireDate		= ServerClock.FromServerTime(time); 
		
		// Clears any earlier entry for this id first; without it, Add would throw on a duplicate
		// key.
		CancelNotification(id);

		PendingNotifications.Add(id, tNotification);
		ELANManager.sendParametrizedNotification(tNotification.Build());
	}

	#endregion PARAMETRIED

	#region CANCEL SPECIFIED

	public static void CancelByPrefix(string prefix)
	{
		// Keys are collected first because CancelNotification removes entries, and a dictionary
		// cannot change while it is enumerated.
		List<string>	tKeysToRemove	= new List<string>();
		foreach(KeyValuePair<string, LocalNotificationData> i in PendingNotifications)
			if(i.Key.StartsWith(prefix))
				tKeysToRemove.Add(i.Key);		

		foreach(string i in tKeysToRemove)
			CancelNotification(i);
	}

	public static void CancelNotification(string id)
	{
		LocalNotificationData	tNotification	= null;
		if(PendingNotifications.TryGetValue(id, out tNotification))
		{
			// Only notifications still in the future are cancelled with the platform; past ones
			// are just dropped from the map.
			if(tNotification.fireDate > DateTime.Now)
			{
				ELANManager.CancelLocalNotification(tNotification.Build().ID);

				Reset();
			}
			PendingNotifications.Remove(id);
		}
	}

	#endregion CANCEL SPECIFIED
}
