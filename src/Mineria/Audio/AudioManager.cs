using UnityEngine;

namespace Mineria.Audio
{
	/// <summary>
	/// The player's music and sound switches: the current state, stored in the preferences when
	/// changed and read back by SyncAudioSetting. Clips are loaded from Resources by name and
	/// played through an AudioSource only while their switch is on.
	/// </summary>
	public static class AudioManager
	{
		private static bool mEnableMusic = true;
		private static bool mEnableSound = true;
		private static AudioSource mMusicSource;
		private static AudioSource mSoundSource;

		public static bool EnableMusic
		{
			get { return mEnableMusic; }
			set
			{
				mEnableMusic = value;
				PlayerPrefs.SetInt("MUSIC_PREF", value ? 1 : 0);
				if (!value && mMusicSource != null)
				{
					mMusicSource.Stop();
				}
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
			if (mEnableSound)
			{
				GetSource(ref mSoundSource).PlayOneShot(Resources.Load<AudioClip>(name));
			}
		}

		/// <summary>
		/// The named clip replaces the music that plays and loops.
		/// </summary>
		public static void PlayMusic(string name)
		{
			if (mEnableMusic)
			{
				AudioSource source = GetSource(ref mMusicSource);
				source.clip = Resources.Load<AudioClip>(name);
				source.loop = true;
				source.Play();
			}
		}

		/// <summary>
		/// Each source sits on its own object that outlives scene loads, made again if destroyed.
		/// </summary>
		private static AudioSource GetSource(ref AudioSource source)
		{
			if (source == null)
			{
				GameObject holder = new GameObject("AudioManager");
				Object.DontDestroyOnLoad(holder);
				source = holder.AddComponent<AudioSource>();
			}
			return source;
		}
	}
}
