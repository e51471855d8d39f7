using UnityEngine;

namespace Mineria.GUI
{
	/// <summary>
	/// The language the player chose, kept in the player prefs; without a choice it is the
	/// device's language.
	/// </summary>
	public static class LocalizationLanguage
	{
		private const string PREF_KEY = "com.mineria.sh.gui.language";
		private static string s_language;

		public static string CurrentLanguage
		{
			get
			{
				if (s_language == null)
				{
					s_language = AppEnvironment.GetPrimaryLanguageCode();
				}
				return s_language;
			}
			set
			{
				s_language = value;
				PlayerPrefs.SetString(PREF_KEY, value);
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// Reads the saved choice; the device's language is looked up only when first needed.
		/// </summary>
		public static void Initialize()
		{
			s_language = PlayerPrefs.GetString(PREF_KEY, null);
			if (s_language == string.Empty)
			{
				s_language = null;
			}
		}
	}
}
