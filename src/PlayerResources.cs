/*
 * Observable store of player resource amounts. Crystal, Mithril, Gold and Honor raise
 * property-change notifications through _SetProperty, using names taken from the string table.
 * ResourceLoad and GoldLoad are plain auto-properties that raise no notification.
 */
using System.ComponentModel;
using Mineria.Data;
using SH.Model;
using UnityEngine;

public sealed class PlayerResources : ObservableEntity, IPlayerResources, INotifyPropertyChanged
{
	[Singleton]
	private long _crystal;

	[Singleton]
	private long _mithril;

	[Singleton]
	private long _gold;

	[Singleton]
	private float _honor;

	[StringKey("A")]
	public long ResourceLoad { get; set; }

	[StringKey("B")]
	public long Crystal
	{
		get { return _crystal; }
		// These string-table ids match the ones ResourceBadgeDialog checks before refreshing its
		// status bar.
		set { _SetProperty(StringTable.igx(-474627738), ref _crystal, value); }
	}

	[StringKey("C")]
	public long Mithril
	{
		get { return _mithril; }
		set { _SetProperty(StringTable.igx(-474627762), ref _mithril, value); }
	}

	[StringKey("D")]
	public long Gold
	{
		get { return _gold; }
		set { _SetProperty(StringTable.igx(-474627752), ref _gold, value); }
	}

	[StringKey("E")]
	public long GoldLoad { get; set; }

	[Singleton]
	public float Honor
	{
		get { return _honor; }
		set { _SetProperty(StringTable.igx(-474628072), ref _honor, value); }
	}
}
