// Stand-in for the local notification plugin's ELANNotification: a notification kept in memory.
using System;

public class ELANNotification
{
	public int ID;
	public string title;
	public string message;
	public bool useSound;
	public string fullClassName;
	public DateTime fireDate;

	public void setFireDate(DateTime date)
	{
		fireDate = date;
	}
}
