/*
 * Notification settings that Build turns into an ELANNotification with a localized fixed title,
 * the message and the fire date, with sound on only when soundName is set.
 */
using System;
using Mineria.GUI;

public sealed class LocalNotificationData {
  public string idSource;
  public string channel;
  public string message;
  public string ticker;
  public int badgeCount;
  public DateTime fireDate;
  public bool isEnabled;
  public string soundName;
  public string payload;
  public LocalNotificationData() {
  }
  public ELANNotification Build() {
    var a = new ELANNotification();
    // idSource must not be null, and equal idSource strings give equal IDs.
    a.ID = Math.Abs(idSource.GetHashCode());
    a.title = Localization.Get("PUSH_NOTIFICATION_TITLE");
    a.message = message;
    a.setFireDate(fireDate);
    a.useSound = !string.IsNullOrEmpty(soundName);
    a.fullClassName = "com.obveza.crimsonarmy.UnityNotificationManager";
    return a;
  }
}
