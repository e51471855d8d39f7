/*
 * Holds static game settings from several sources. Some are loaded lazily into static fields from
 * persistent files or a Resources asset and reloaded while still null. Others live in PlayerPrefs,
 * depend on the device class, or are fixed constants. The two URLs join a string-table host and
 * path, either of which a non-empty WorldMap.Current field can replace.
 */
using System;

public sealed class GameSettings
{
    [Singleton]
    private static string sDeviceKey;
    [Singleton]
    public static string ExtraArgs;
    [Singleton]
    public static int RunCount;
    [Singleton]
    private static string sBuildVersion;
    [Singleton]
    private static string sLocalVersion;
    [Singleton]
    public static bool isOfflineMode;
    [Singleton]
    public static int LogLevel = -8;

    public static string DeviceKey
    {
        get
        {
            // A load that yields null is retried on every get.
            if (sDeviceKey == null)
            {
                sDeviceKey = AppEnvironment.LoadPersistent<string>(StringTable.igx(-474681468));
            }
            return sDeviceKey;
        }
        set
        {
            sDeviceKey = value;
            // The setter writes through to persistent storage under the same key the getter reads.
            AppEnvironment.SavePersistent<string>(sDeviceKey, StringTable.igx(-474681468));
        }
    }

    public static string MAINTENANCE_STATUS_URL
    {
        get
        {
            string path = StringTable.igx(-474681454);
            string host = StringTable.igx(-474689423);
            // Host and path are replaced independently, and only by non-empty values. They are
            // joined with no separator added.
            if (WorldMap.Current != null)
            {
                if (!string.IsNullOrEmpty(WorldMap.Current.codeText))
                {
                    path = WorldMap.Current.codeText;
                }
                if (!string.IsNullOrEmpty(WorldMap.Current.mapCellText))
                {
                    host = WorldMap.Current.mapCellText;
                }
            }
            return host + path;
        }
    }

    public static string GAME_CONFIG_URL
    {
        get
        {
            string path = StringTable.igx(-474689498);
            string host = StringTable.igx(-474689423);
            if (WorldMap.Current != null)
            {
                // Same rule as MAINTENANCE_STATUS_URL, except that regionText supplies the path.
                if (!string.IsNullOrEmpty(WorldMap.Current.regionText))
                {
                    path = WorldMap.Current.regionText;
                }
                if (!string.IsNullOrEmpty(WorldMap.Current.mapCellText))
                {
                    host = WorldMap.Current.mapCellText;
                }
            }
            return host + path;
        }
    }

    [Singleton]
    public static float CityViewDefaultZoom
    {
        get
        {
            float zoom;
            if (AppEnvironment.GetDeviceClass() == AppEnvironment.DeviceType.Phone)
            {
                zoom = 3f;
            }
            else
            {
                zoom = 2f;
            }
            return zoom;
        }
    }

    [Singleton]
    public static float MapViewDefaultZoom
    {
        get
        {
            float zoom;
            if (AppEnvironment.GetDeviceClass() == AppEnvironment.DeviceType.Phone)
            {
                zoom = 0.6f;
            }
            else
            {
                zoom = 0.4f;
            }
            return zoom;
        }
    }

    [Singleton]
    public static float MapViewMinScale
    {
        get
        {
            // Phones get 0.35, other devices 0.25. The maximum below is 0.8 for every device.
            float scale;
            if (AppEnvironment.GetDeviceClass() == AppEnvironment.DeviceType.Phone)
            {
                scale = 0.35f;
            }
            else
            {
                scale = 0.25f;
            }
            return scale;
        }
    }

    [Singleton]
    public static float MapViewMaxScale
    {
        get { return 0.8f; }
    }

    [Singleton]
    public static int TimeToEnergyRatio
    {
        get { return 15; }
    }

    [Singleton]
    public static bool IsPayPalSelected
    {
        get
        {
            // Any positive stored value counts as true, and a missing key reads as 0, which is
            // false.
            return UnityEngine.PlayerPrefs.GetInt(StringTable.igx(-474689532), 0) > 0;
        }
        set
        {
            UnityEngine.PlayerPrefs.SetInt(StringTable.igx(-474689532), value ? 1 : 0);
            // The setter saves PlayerPrefs immediately.
            UnityEngine.PlayerPrefs.Save();
        }
    }

    public static void ApplyPayPalDefault(int option)
    {
        // Applies only when option is 2 and no choice is stored, so an earlier explicit false is
        // kept.
        if (option == 2 && !UnityEngine.PlayerPrefs.HasKey(StringTable.igx(-474689532)))
        {
            IsPayPalSelected = true;
        }
    }

    [Singleton]
    public static string BuildVersion
    {
        get
        {
            if (sBuildVersion == null)
            {
                try
                {
                    UnityEngine.TextAsset asset = UnityEngine.Resources.Load<UnityEngine.TextAsset>(StringTable.igx(-474689285));
                    // A missing asset makes asset.text throw. The error is logged, the value stays
                    // null and the next get tries again.
                    sBuildVersion = asset.text.Trim();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError(e);
                    sBuildVersion = null;
                }
            }
            return sBuildVersion;
        }
    }

    [Singleton]
    public static string LocalVersion
    {
        get
        {
            if (sLocalVersion == null)
            {
                try
                {
                    byte[] bytes = AppEnvironment.ReadPersistentBytes(StringTable.igx(-474689291));
                    // Missing bytes leave the value null, so later gets read the file again.
                    if (bytes != null)
                    {
                        sLocalVersion = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length).Trim();
                    }
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogError(e);
                    sLocalVersion = null;
                }
            }
            return sLocalVersion;
        }
        set
        {
            // The value is cached before the write, so a failed write is only logged while the new
            // value still holds in memory.
            sLocalVersion = value;
            try
            {
                AppEnvironment.WritePersistentFile(System.Text.Encoding.UTF8.GetBytes(sLocalVersion), StringTable.igx(-474689291));
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e);
            }
        }
    }

    [Singleton]
    public static bool IsVersionValid
    {
        // String equality, so two nulls count as valid.
        get { return BuildVersion == LocalVersion; }
    }

    [Singleton]
    public static int BatteryOption
    {
        get
        {
            // Defaults to 1 when nothing is stored.
            return UnityEngine.PlayerPrefs.GetInt(StringTable.igx(-474689341), 1);
        }
        set
        {
            // Option 0 uses RetryDelays[2] or 60, option 1 uses [1] or 30, and option 2 uses [0]
            // or 15. Any other value only sets nothing here, though it is still stored below.
            switch (value)
            {
                case 0:
                    int high;
                    if (GameSettings2.Current != null)
                    {
                        high = GameSettings2.Current.RetryDelays[2];
                    }
                    else
                    {
                        high = 60;
                    }
                    Mineria.GUI.FPSController.UI_FPS_LOW = high;
                    break;
                case 1:
                    int medium;
                    if (GameSettings2.Current != null)
                    {
                        medium = GameSettings2.Current.RetryDelays[1];
                    }
                    else
                    {
                        medium = 30;
                    }
                    Mineria.GUI.FPSController.UI_FPS_LOW = medium;
                    break;
                case 2:
                    int low;
                    if (GameSettings2.Current != null)
                    {
                        low = GameSettings2.Current.RetryDelays[0];
                    }
                    else
                    {
                        low = 15;
                    }
                    Mineria.GUI.FPSController.UI_FPS_LOW = low;
                    break;
            }
            UnityEngine.PlayerPrefs.SetInt(StringTable.igx(-474689341), value);
        }
    }

    public static void ReapplyBatteryOption()
    {
        // Runs the setter with the stored option, so once GameSettings2.Current is set its values
        // replace the fallbacks.
        BatteryOption = BatteryOption;
    }

    /// <summary>
    /// Gets or sets the translation language.
    /// </summary>
    /// <value>
    /// The translation language.
    /// </value>
    [Singleton]
    public static string TranslationLanguage
    {
        get
        {
            // Falls back to the device's full language code when nothing is stored. This setter
            // does not call PlayerPrefs.Save.
            return UnityEngine.PlayerPrefs.GetString(StringTable.igx(-474689349), AppEnvironment.GetFullLanguageCode());
        }
        set
        {
            UnityEngine.PlayerPrefs.SetString(StringTable.igx(-474689349), value);
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether animations are enabled.
    /// </summary>
    /// <value>
    /// <c>true</c> if animations enabled; otherwise, <c>false</c>.
    /// </value>
    [Singleton]
    public static bool EnableAnimations
    {
        get
        {
            // Animations default to enabled when no value is stored.
            return UnityEngine.PlayerPrefs.GetInt(StringTable.igx(-474689385), 1) > 0;
        }
        set
        {
            UnityEngine.PlayerPrefs.SetInt(StringTable.igx(-474689385), value ? 1 : 0);
        }
    }

    [Singleton]
    public static int Platform
    {
        get { return 7; }
    }
}
