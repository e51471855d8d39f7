using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Mineria.Audio;
using Mineria.Data;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class CoreTests
{
	class Cell : ObservableEntity
	{
		int _level;
		string _name;
		public int Level { get { return _level; } set { SetProperty(ref _level, value); } }
		public string Name { get { return _name; } set { _SetProperty(ref _name, value); } }
	}

	[Fact]
	public void ChangesInsideAnUpdateBatchComeOutAsOneChange()
	{
		var cell = new Cell();
		var names = new List<string>();
		cell.PropertyChanged += (sender, e) => names.Add(e.PropertyName);

		// Nested batches hold every change until the outermost EndUpdate, which raises one
		// change without a name (every property).
		cell.BeginUpdate();
		cell.BeginUpdate();
		cell.Level = 2;
		cell.Name = "north";
		cell.EndUpdate();
		Assert.Empty(names);
		cell.EndUpdate();
		Assert.Equal(new[] { "" }, names);
		Assert.Equal(2, cell.Level);

		// A batch without a change raises nothing; outside a batch each change carries the
		// property's own name.
		cell.BeginUpdate();
		cell.Level = 2;
		cell.EndUpdate();
		cell.Level = 3;
		Assert.Equal(new[] { "", "Level" }, names);
	}

	[Fact]
	public void MusicSwitchStopsThePlayingMusicAndSkipsMusicWhileOff()
	{
		// The settings dialog's music button, with the indicator its callback moves.
		var button = new GameObject("Button_EnableMusic");
		var indicator = new GameObject("Indicator");
		indicator.transform.parent = button.transform;
		indicator.AddComponent<UISprite>();
		object dialog = RuntimeHelpers.GetUninitializedObject(typeof(AudioSettingsDialog));
		MethodInfo toggle = typeof(AudioSettingsDialog).GetMethod("EnableMusicCallback", BindingFlags.NonPublic | BindingFlags.Instance);
		bool enabled = AudioManager.EnableMusic;
		try
		{
			AudioManager.EnableMusic = true;
			AudioManager.PlayMusic("SH/BGM_Battle");
			AudioSource music = Object.FindObjectsOfType<AudioSource>().Single(s => s.clip != null && s.clip.name == "BGM_Battle");
			Assert.True(music.isPlaying && music.loop);

			toggle.Invoke(dialog, new object[] { button });
			Assert.False(music.isPlaying);
			AudioManager.PlayMusic("Open");
			Assert.False(music.isPlaying);
			Assert.Equal("BGM_Battle", music.clip.name);
		}
		finally
		{
			AudioManager.EnableMusic = enabled;
			PlayerPrefs.DeleteKey("MUSIC_PREF");
			Object.DestroyImmediate(GameObject.Find("AudioManager"));
			Object.DestroyImmediate(button);
		}
	}
}
