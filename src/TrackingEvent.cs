/*
 * Sends an analytics event as a Base64 JSON form post to a URL built by ServerSettings. Sending
 * only happens while no player is loaded or the current player's continent is the tutorial. The
 * payload combines device id, device info, attribution data, the event name and server time.
 */
using Mineria.Network;
using Mineria.Utils;
using SH;
using SH.Controller;
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;

public sealed class TrackingEvent
{
	[StringKey("A")]
	public string UserId;
	[StringKey("B")]
	public string EventName;
	[StringKey("C")]
	public string AttributionData;
	[StringKey("D")]
	public DeviceInfo Device;
	[StringKey("E")]
	public DateTime Timestamp;

	public static void TrackEvent(string eventName)
	{
		// A loaded player whose Continent is null sends nothing.
		if (Player.Current == null || Player.Current.Continent != null && Player.Current.Continent.IsTutorial)
		{
			UpdateManager.BeginCoroutine(TrackingEvent.SendEvent(eventName));
		}
		return;
	}

	private static System.Collections.IEnumerator SendEvent(string eventName)
	{
		// A null or empty name yields once and posts nothing.
		if (!string.IsNullOrEmpty(eventName))
		{
			TrackingEvent payload = new TrackingEvent
			{
				UserId = AppEnvironment.GetDeviceId(),
				Device = DeviceInfo.Collect(),
				EventName = eventName,
				AttributionData = AppsFlyerController.AttributionData,
				Timestamp = ServerClock.GetServerNow()
			};
			WWWForm form = new WWWForm();
			form.AddField(StringTable.igx(-474685749), JsonSerializer.SerializeToBase64<TrackingEvent>(payload, StringTable.igx(-474685760)));
			WWW request = new WWW(ServerSettings.BuildDownloadUrl(), form);
			// Waits for the post to finish; the response is never read.
			yield return request;
		}
		else
		{
			yield return null;
		}
	}
}
