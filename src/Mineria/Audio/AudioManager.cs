using UnityEngine;

namespace Mineria.Audio
{
	/// <summary>
	/// The player's music and sound switches: the current state, stored in the preferences when
	/// changed and read back by SyncAudioSetting. The audio plugin stand-in has no output, so
	/// nothing is played.
	/// </summary>
	public static class AudioManager
	{
		private static bool mEnableMusic = true;
		private static bool mEnableSound = true;

		public static bool EnableMusic
		{
			get { return mEnableMusic; }
			set
			{
				mEnableMusic = value;
				PlayerPrefs.SetInt("MUSIC_PREF", value ? 1 : 0);
			}
		}

		public static bool EnableSound
		{
			get { return mEnableSound; }
			set
			{
				mEnableSound = value;
				PlayerPrefs.SetInt("SOUND_PREF", value ? 1 : 0);
			}
		}

		/// <summary>
		/// Both switches are on until the player turns one off.
		/// </summary>
		public static void SyncAudioSetting()
		{
			mEnableMusic = PlayerPrefs.GetInt("MUSIC_PREF", 1) != 0;
			mEnableSound = PlayerPrefs.GetInt("SOUND_PREF", 1) != 0;
		}

		public static void PlaySound(string name)
		{
		}

		public static void PlayMusic(string name)
		{
		}
	}
}
