/*
 * Gathers device and platform facts for the app: screen geometry, a phone-or-tablet guess, the
 * system language as a code, Android package data and stable device and install identifiers.
 * Persistent values run through one pipeline: JSON, UTF-8, gzip, then a cipher keyed from the file
 * name and a password, written under the persistent or temporary data path; loading reverses each
 * step. The password is normally the device id, so the device id file is read and written with a
 * fixed string-table password instead. Paths and both identifiers are cached in static fields
 * after first use, and most I/O failures are logged as warnings and returned as null or default
 * rather than thrown.
 */
using System;
using System.Threading;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using UnityEngine;

public static partial class AppEnvironment
{
  static AppEnvironment()
  {
  }

  /// <summary>
  /// The device class by screen.
  /// </summary>
  public enum DeviceType
  {
    Phone,
    Tablet
  }

  /// <summary>
  /// Counts a screen as a tablet only when it is near 4:3, whichever way the device is held: short
  /// side over long side must be within 0.01 of 0.75. For 1536x2048 the ratio is 0.75, so Tablet;
  /// for 1080x1920 it is 0.5625, so Phone.
  /// </summary>
  private static DeviceType GetDeviceTypeByAspect()
  {
    DeviceType result = DeviceType.Phone;
    float width = (float)Math.Min(Screen.width, Screen.height) / (float)Math.Max(Screen.width, Screen.height);
    if (Mathf.Abs(width - (3f / 4f)) < 0.01f)
    {
      result = DeviceType.Tablet;
    }
    return result;
  }

  /// <summary>
  /// Width in UI units at the UIRoot's manual height, keeping the screen's aspect. NGUI's
  /// manualHeight is an int, so the product and division run in integers and truncate before the
  /// cast: height 720 on 1366x768 gives 983520 / 768 = 1280, not 1280.6. A UIRoot must be in the
  /// scene, since FindObjectOfType returns null otherwise.
  /// </summary>
  public static Vector2 GetManualScreenSize()
  {
    UIRoot uiRoot = UnityEngine.Object.FindObjectOfType<UIRoot>();
    return new Vector2((float)(uiRoot.manualHeight * Screen.width / Screen.height), (float)uiRoot.manualHeight);
  }

  /// <summary>
  /// Pixels per UI unit vertically, for example 1080 / 720 = 1.5; it has the same UIRoot
  /// requirement as GetManualScreenSize.
  /// </summary>
  public static float GetManualScale()
  {
    UIRoot uiRoot = UnityEngine.Object.FindObjectOfType<UIRoot>();
    return (float)Screen.height / (float)uiRoot.manualHeight;
  }

  public static double GetScreenDpi()
  {
    float num;
    // Unity reports a dpi of 0 when it cannot tell, so 96 is used then; the inch sizes below stay
    // finite but describe a 96-dpi screen.
    if (Screen.dpi > 0f)
    {
      num = Screen.dpi;
    }
    else
    {
      num = 96f;
    }
    return (double)num;
  }

  public static double GetScreenWidthInches()
  {
    return (double)Screen.width / AppEnvironment.GetScreenDpi();
  }

  public static double GetScreenHeightInches()
  {
    return (double)Screen.height / AppEnvironment.GetScreenDpi();
  }

  public static double GetScreenDiagonalInches()
  {
    return Math.Sqrt(Math.Pow(AppEnvironment.GetScreenWidthInches(), 2d) + Math.Pow(AppEnvironment.GetScreenHeightInches(), 2d));
  }

  /// <summary>
  /// Splits at a 6-inch diagonal. A 1080x1920 screen at 400 dpi is 2.7 by 4.8 inches, diagonal
  /// about 5.51, so Phone; the same pixels on the 96-dpi fallback give about 22.9 inches, so
  /// Tablet.
  /// </summary>
  public static DeviceType GetDeviceClass()
  {
    DeviceType result;
    if (AppEnvironment.GetScreenDiagonalInches() < 6.0)
    {
      result = DeviceType.Phone;
    }
    else
    {
      result = DeviceType.Tablet;
    }
    return result;
  }

  /// <summary>
  /// Returns the hash code of whichever thread calls it, not a value stored at startup, so it
  /// identifies the main thread only when called from it.
  /// </summary>
  public static int GetMainThreadId()
  {
    return Thread.CurrentThread.GetHashCode();
  }

  /// <summary>
  /// Compares a thread value recorded earlier with the calling thread's, and on a mismatch only
  /// logs an info message with the owner's full type name; nothing is thrown. owner must not be
  /// null, since its type is read for the message.
  /// </summary>
  public static void AssertThread(object owner, int threadId)
  {
    if (threadId != AppEnvironment.GetMainThreadId())
    {
      DebugLog.LogInfo(StringTable.Get(-474621633), new object[]
      {
        owner.GetType().FullName
      });
    }
  }

  /// <summary>
  /// Maps the system language to a short code for the listed languages only. Every other language,
  /// English and ChineseTraditional included, falls to the default entry, which is the same entry
  /// GetFullLanguageCode uses for English. Chinese and ChineseSimplified share one code.
  /// </summary>
  public static string GetPrimaryLanguageCode()
  {
    string result;
    switch (Application.systemLanguage)
    {
    case SystemLanguage.Russian:
      result = StringTable.Get(-474621443);
      break;
    case SystemLanguage.Spanish:
      result = StringTable.Get(-474621494);
      break;
    case SystemLanguage.German:
      result = StringTable.Get(-474619261);
      break;
    case SystemLanguage.Chinese:
    case SystemLanguage.ChineseSimplified:
      result = StringTable.Get(-474621501);
      break;
    case SystemLanguage.Italian:
      result = StringTable.Get(-474621480);
      break;
    case SystemLanguage.French:
      result = StringTable.Get(-474621487);
      break;
    case SystemLanguage.Portuguese:
      result = StringTable.Get(-474621522);
      break;
    case SystemLanguage.Korean:
      result = StringTable.Get(-474621529);
      break;
    case SystemLanguage.Japanese:
      result = StringTable.Get(-474621508);
      break;
    default:
      result = StringTable.Get(-474621515);
      break;
    }
    return result;
  }

  /// <summary>
  /// Wider mapping than GetPrimaryLanguageCode; languages present in both use the same string-table
  /// entries, so the two methods agree where they overlap. Unlisted languages also fall back to the
  /// English entry.
  /// </summary>
  public static string GetFullLanguageCode()
  {
    string result;
    switch (Application.systemLanguage)
    {
    case SystemLanguage.Afrikaans:
      result = StringTable.Get(-474621566);
      break;
    case SystemLanguage.Arabic:
      result = StringTable.Get(-474621541);
      break;
    case SystemLanguage.Basque:
      result = StringTable.Get(-474621552);
      break;
    case SystemLanguage.Belarusian:
      result = StringTable.Get(-474621335);
      break;
    case SystemLanguage.Bulgarian:
      result = StringTable.Get(-474621338);
      break;
    case SystemLanguage.Catalan:
      result = StringTable.Get(-474621313);
      break;
    case SystemLanguage.Chinese:
    case SystemLanguage.ChineseSimplified:
      result = StringTable.Get(-474621501);
      break;
    case SystemLanguage.Czech:
      result = StringTable.Get(-474621324);
      break;
    case SystemLanguage.Danish:
      result = StringTable.Get(-474621363);
      break;
    case SystemLanguage.Dutch:
      result = StringTable.Get(-474621350);
      break;
    case SystemLanguage.English:
      result = StringTable.Get(-474621515);
      break;
    case SystemLanguage.Estonian:
      result = StringTable.Get(-474621357);
      break;
    case SystemLanguage.Faroese:
      result = StringTable.Get(-474621400);
      break;
    case SystemLanguage.Finnish:
      result = StringTable.Get(-474621407);
      break;
    case SystemLanguage.French:
      result = StringTable.Get(-474621487);
      break;
    case SystemLanguage.German:
      result = StringTable.Get(-474619261);
      break;
    case SystemLanguage.Greek:
      result = StringTable.Get(-474621378);
      break;
    case SystemLanguage.Hebrew:
      result = StringTable.Get(-474621385);
      break;
    case SystemLanguage.Hungarian:
      result = StringTable.Get(-474621428);
      break;
    case SystemLanguage.Icelandic:
      result = StringTable.Get(-474621435);
      break;
    case SystemLanguage.Indonesian:
      result = StringTable.Get(-474621422);
      break;
    case SystemLanguage.Italian:
      result = StringTable.Get(-474621480);
      break;
    case SystemLanguage.Japanese:
      result = StringTable.Get(-474621508);
      break;
    case SystemLanguage.Korean:
      result = StringTable.Get(-474621529);
      break;
    case SystemLanguage.Latvian:
      result = StringTable.Get(-474621205);
      break;
    case SystemLanguage.Lithuanian:
      result = StringTable.Get(-474621216);
      break;
    case SystemLanguage.Norwegian:
      result = StringTable.Get(-474613854);
      break;
    case SystemLanguage.Polish:
      result = StringTable.Get(-474621191);
      break;
    case SystemLanguage.Portuguese:
      result = StringTable.Get(-474621522);
      break;
    case SystemLanguage.Romanian:
      result = StringTable.Get(-474621194);
      break;
    case SystemLanguage.Russian:
      result = StringTable.Get(-474621443);
      break;
    case SystemLanguage.SerboCroatian:
      result = StringTable.Get(-474621233);
      break;
    case SystemLanguage.Slovak:
      result = StringTable.Get(-474621244);
      break;
    case SystemLanguage.Slovenian:
      result = StringTable.Get(-474621219);
      break;
    case SystemLanguage.Spanish:
      result = StringTable.Get(-474621494);
      break;
    case SystemLanguage.Swedish:
      result = StringTable.Get(-474621270);
      break;
    case SystemLanguage.Thai:
      result = StringTable.Get(-474621277);
      break;
    case SystemLanguage.Turkish:
      result = StringTable.Get(-474621256);
      break;
    case SystemLanguage.Ukrainian:
      result = StringTable.Get(-474621263);
      break;
    case SystemLanguage.Vietnamese:
      result = StringTable.Get(-474621298);
      break;
    default:
      result = StringTable.Get(-474621515);
      break;
    }
    return result;
  }

  /// <summary>
  /// Always returns null.
  /// </summary>
  public static string GetLanguageOverride()
  {
    return null;
  }

  public static string[] GetAndroidInstalledApps()
  {
    int i;
    string[] result = null;
    // Walks the Java bridge by string-table names: it reads a static object, passes it to a static
    // method, calls a method on the result with one string argument, converts the returned Java
    // array and reads one string field from each element.
    try
    {
      AndroidJavaClass androidJavaClass = new AndroidJavaClass(StringTable.Get(-474614094));
      AndroidJavaObject androidJavaObject = androidJavaClass.GetStatic<AndroidJavaObject>(StringTable.Get(-474614121));
      AndroidJavaClass androidJavaClass2 = new AndroidJavaClass(StringTable.Get(-474621305));
      AndroidJavaObject androidJavaObject2 = androidJavaClass2.CallStatic<AndroidJavaObject>(StringTable.Get(-474621063), new object[]
      {
        androidJavaObject
      });
      AndroidJavaObject androidJavaObject3 = androidJavaObject2.Call<AndroidJavaObject>(StringTable.Get(-474621065), new object[]
      {
        StringTable.Get(-474621089)
      });
      AndroidJavaObject[] array = AndroidJNIHelper.ConvertFromJNIArray<AndroidJavaObject[]>(androidJavaObject3.GetRawObject());
      // A null array leaves the result null rather than an empty array.
      if (array != null)
      {
        List<string> list = new List<string>();
        for (i = 0; i < array.Length; i++)
        {
          list.Add(array[i].Get<string>(StringTable.Get(-474621140)));
        }
        result = list.ToArray();
      }
    }
    catch
    {
      // Any exception from the Java bridge, for example a class or member that cannot be found,
      // also gives null, so callers cannot tell failure from no data.
      result = null;
    }
    return result;
  }

  /// <summary>
  /// Lazily caches the identifier in deviceId. On first use it reads the stored value; if none is
  /// found, it takes Unity's deviceUniqueIdentifier, adds a fixed string-table prefix and writes
  /// the result back, so later runs return the stored string instead of reading the platform value
  /// again.
  /// </summary>
  public static string GetDeviceId()
  {
    if (string.IsNullOrEmpty(AppEnvironment.deviceId))
    {
      // Must go through ReadSecureString, whose cipher uses a fixed password: the two-argument
      // CreateCipher calls GetDeviceId, so reading this file with it would recurse.
      AppEnvironment.deviceId = AppEnvironment.ReadSecureString(StringTable.Get(-474621125));
      if (string.IsNullOrEmpty(AppEnvironment.deviceId))
      {
        AppEnvironment.deviceId = SystemInfo.deviceUniqueIdentifier;
        AppEnvironment.deviceId = StringTable.Get(-474621135) + AppEnvironment.deviceId;
        AppEnvironment.WriteSecureString(AppEnvironment.deviceId, StringTable.Get(-474621125));
      }
    }
    return AppEnvironment.deviceId;
  }

  /// <summary>
  /// Reverses WriteSecureString: it decrypts with the fixed-password cipher keyed on fileName,
  /// gunzips, reads all text and JSON-deserializes a string.
  /// </summary>
  private static string ReadSecureString(string fileName)
  {
    string text = null;
    try
    {
      byte[] array = AppEnvironment.ReadPersistentBytes(fileName);
      // A missing or unreadable file has already been logged by ReadPersistentBytes and gives null
      // here without any decryption.
      if (array != null)
      {
        StreamReader streamReader = new StreamReader(new GzipStream(new MemoryStream(AppEnvironment.TransformBytes(AppEnvironment.CreateCipher(fileName, StringTable.Get(-474621172), false), array, 0, array.Length)), EncodingMode.Decompress));
        text = JsonHelper.DeserializeGeneric<string>(streamReader.ReadToEnd());
        streamReader.Close();
      }
    }
    catch (Exception error_)
    {
      // A failed decryption, decompression or parse is logged and reported as null, so GetDeviceId
      // treats a damaged file like an absent one and writes a fresh value.
      DebugLog.LogWarning(string.Format(StringTable.Get(-474623922), fileName, error_), new object[0]);
      text = null;
    }
    return text;
  }

  /// <summary>
  /// Same steps as SerializeSecure but with the fixed string-table password, so the bytes do not
  /// depend on the device id. Failures, the file write included, are only logged.
  /// </summary>
  private static void WriteSecureString(string value, string fileName)
  {
    try
    {
      MemoryStream memoryStream = new MemoryStream();
      GzipStream gzipStream = new GzipStream(memoryStream, EncodingMode.Compress);
      gzipStream.SetStrategy(FlushOptions.Sync);
      byte[] array = Encoding.UTF8.GetBytes(JsonHelper.SerializeGeneric<string>(value));
      gzipStream.Write(array, 0, array.Length);
      gzipStream.Flush();
      // The gzip stream is closed before memoryStream.ToArray so the compressed tail reaches the
      // buffer; MemoryStream.ToArray still works after its stream is closed.
      gzipStream.Close();
      CipherTransform cipher = AppEnvironment.CreateCipher(fileName, StringTable.Get(-474621172), true);
      array = memoryStream.ToArray();
      AppEnvironment.WritePersistentFile(AppEnvironment.TransformBytes(cipher, array, 0, array.Length), fileName);
    }
    catch (Exception error_)
    {
      DebugLog.LogWarning(string.Format(StringTable.Get(-474621162), fileName, error_), new object[0]);
    }
  }

  /// <summary>
  /// Cached in installId; otherwise it is loaded from its persistent file, and if that gives null,
  /// a new GUID string is created and saved. LoadPersistent keys its cipher on the device id, so
  /// the file must be decrypted under the same device id that wrote it; if it cannot be read, a new
  /// id replaces it.
  /// </summary>
  public static string GetInstallId()
  {
    if (AppEnvironment.installId == null)
    {
      AppEnvironment.installId = AppEnvironment.LoadPersistent<string>(StringTable.Get(-474620944));
      if (AppEnvironment.installId == null)
      {
        AppEnvironment.installId = Guid.NewGuid().ToString();
        AppEnvironment.SavePersistent<string>(AppEnvironment.installId, StringTable.Get(-474620944));
      }
    }
    return AppEnvironment.installId;
  }

  /// <summary>
  /// Keys the cipher on the device id, so the first secure serialize or deserialize also runs
  /// GetDeviceId, which may read or write its own file.
  /// </summary>
  private static CipherTransform CreateCipher(string fileName, bool forEncryption)
  {
    return AppEnvironment.CreateCipher(fileName, AppEnvironment.GetDeviceId(), forEncryption);
  }

  /// <summary>
  /// Builds a 16-byte key by walking both byte arrays for as many steps as the longer one has
  /// bytes. The shorter array wraps, and steps past 16 wrap back onto earlier key bytes. Each step
  /// adds into a key byte modulo 128, so every byte stays in 0..127. With password bytes 97, 98 and
  /// file name byte 120: key[0] = (0+97+120)%128 = 89, key[1] = (0+98+120)%128 = 90, and the other
  /// 14 bytes stay 0.
  /// </summary>
  private static CipherTransform CreateCipher(string fileName, string password, bool forEncryption)
  {
    byte[] array = new byte[16];
    byte[] bytes = Encoding.UTF8.GetBytes(password);
    byte[] bytes2 = Encoding.UTF8.GetBytes(fileName);
    for (int i = 0; i < Mathf.Max(bytes.Length, bytes2.Length); i++)
    {
      array[i % array.Length] = (byte)((array[i % array.Length] + bytes[i % bytes.Length] + bytes2[i % bytes2.Length]) % 128);
    }
    // The Rc5Cipher is wrapped in a BlockBufferStream and started with the direction flag and the
    // derived key. Decryption needs the same file name and password as encryption to rebuild the
    // same key.
    CipherTransform cipher = new BlockBufferStream(new Rc5Cipher());
    cipher.FinishStream(forEncryption, new BinaryPayload(array));
    return cipher;
  }

  /// <summary>
  /// Runs the whole input through the cipher in one pass. WriteBlocks fills a buffer sized by
  /// GetOutputSize, FinishWithPadding writes the final block after it, and the two returned counts
  /// give the real length. Copying only those num3 bytes drops any unused tail of the size
  /// estimate.
  /// </summary>
  private static byte[] TransformBytes(CipherTransform cipher, byte[] input, int offset, int length)
  {
    int size = cipher.GetOutputSize(length);
    byte[] array = new byte[size];
    int num = cipher.WriteBlocks(input, offset, length, array, 0);
    int num2 = cipher.FinishWithPadding(array, num);
    int num3 = num + num2;
    byte[] array2 = new byte[num3];
    Array.Copy(array, 0, array2, 0, num3);
    return array2;
  }

  /// <summary>
  /// Produces the bytes that SaveToDirectory writes: JSON, UTF-8, gzip with sync flushing, then the
  /// device-id-keyed cipher for fileName. It catches nothing, so serialization or cipher errors
  /// reach the caller.
  /// </summary>
  public static byte[] SerializeSecure<T>(T value, string fileName)
  {
    MemoryStream memoryStream = new MemoryStream();
    GzipStream gzipStream = new GzipStream(memoryStream, EncodingMode.Compress);
    gzipStream.SetStrategy(FlushOptions.Sync);
    byte[] array = Encoding.UTF8.GetBytes(JsonHelper.SerializeGeneric<T>(value));
    gzipStream.Write(array, 0, array.Length);
    gzipStream.Flush();
    gzipStream.Close();
    CipherTransform cipher = AppEnvironment.CreateCipher(fileName, true);
    array = memoryStream.ToArray();
    return AppEnvironment.TransformBytes(cipher, array, 0, array.Length);
  }

  /// <summary>
  /// Inverse of SerializeSecure. It needs the same fileName, because the name is part of the key,
  /// so a file renamed without re-saving no longer decrypts to the same data. Errors propagate;
  /// LoadFromDirectory is what turns them into default.
  /// </summary>
  public static T DeserializeSecure<T>(byte[] data, string fileName)
  {
    T result;
    result = default(T);
    StreamReader streamReader = new StreamReader(new GzipStream(new MemoryStream(AppEnvironment.TransformBytes(AppEnvironment.CreateCipher(fileName, false), data, 0, data.Length)), EncodingMode.Decompress));
    result = JsonHelper.DeserializeGeneric<T>(streamReader.ReadToEnd());
    streamReader.Close();
    return result;
  }

  public static string GetPersistentPath()
  {
    // The Unity path is read on the first call only and reused afterwards.
    if (string.IsNullOrEmpty(AppEnvironment.persistentPath))
    {
      AppEnvironment.persistentPath = Application.persistentDataPath;
    }
    return AppEnvironment.persistentPath;
  }

  public static string GetTemporaryPath()
  {
    if (string.IsNullOrEmpty(AppEnvironment.temporaryPath))
    {
      AppEnvironment.temporaryPath = Application.temporaryCachePath;
    }
    return AppEnvironment.temporaryPath;
  }

  public static void SavePersistent<T>(T value, string fileName)
  {
    AppEnvironment.SaveToDirectory<T>(value, AppEnvironment.GetPersistentPath(), fileName);
  }

  public static void SaveTemporary<T>(T value, string fileName)
  {
    AppEnvironment.SaveToDirectory<T>(value, AppEnvironment.GetTemporaryPath(), fileName);
  }

  /// <summary>
  /// Writes raw bytes without the secure pipeline. An I/O error is logged with the full path and
  /// swallowed, so the caller cannot tell whether the write happened.
  /// </summary>
  public static void WritePersistentFile(byte[] data, string fileName)
  {
    string text = AppEnvironment.GetPersistentPath();
    try
    {
      AppEnvironment.WriteFileBytes(data, text, fileName);
    }
    catch (Exception error_)
    {
      DebugLog.LogWarning(string.Format(StringTable.Get(-474621162), Path.Combine(text, fileName), error_), new object[0]);
    }
  }

  public static void WriteCacheBytes(byte[] data, string fileName)
  {
    // Raw bytes go into a fixed subfolder of the persistent path, which is created first if
    // missing; ReadCacheBytes reads from the same folder.
    string basePath = Path.Combine(AppEnvironment.GetPersistentPath(), StringTable.Get(-474620983));
    try
    {
      if (!Directory.Exists(basePath))
      {
        Directory.CreateDirectory(basePath);
      }
      AppEnvironment.WriteFileBytes(data, basePath, fileName);
    }
    catch (Exception error_)
    {
      DebugLog.LogWarning(string.Format(StringTable.Get(-474621162), Path.Combine(basePath, fileName), error_), new object[0]);
    }
  }

  private static void SaveToDirectory<T>(T value, string directory, string fileName)
  {
    // A null value is skipped without a log, leaving any existing file untouched. Serialization
    // and writing share one try, so a failed serialization is logged before the file is opened.
    if (value != null)
    {
      try
      {
        AppEnvironment.WriteFileBytes(AppEnvironment.SerializeSecure<T>(value, fileName), directory, fileName);
      }
      catch (Exception error_)
      {
        DebugLog.LogWarning(string.Format(StringTable.Get(-474621162), Path.Combine(directory, fileName), error_), new object[0]);
      }
    }
  }

  /// <summary>
  /// Returns default(T) when the file is missing or cannot be decrypted or parsed; each of these
  /// cases is logged as a warning.
  /// </summary>
  public static T LoadPersistent<T>(string fileName)
  {
    return AppEnvironment.LoadFromDirectory<T>(AppEnvironment.GetPersistentPath(), fileName);
  }

  public static T LoadTemporary<T>(string fileName)
  {
    return AppEnvironment.LoadFromDirectory<T>(AppEnvironment.GetTemporaryPath(), fileName);
  }

  public static byte[] ReadPersistentBytes(string fileName)
  {
    // Raw read of a persistent file; any error, a missing file included, is logged and gives null.
    byte[] result = null;
    string basePath = AppEnvironment.GetPersistentPath();
    try
    {
      result = AppEnvironment.ReadFileBytes(basePath, fileName);
    }
    catch (Exception error_)
    {
      DebugLog.LogWarning(string.Format(StringTable.Get(-474623922), Path.Combine(basePath, fileName), error_), new object[0]);
      result = null;
    }
    return result;
  }

  public static byte[] ReadCacheBytes(string fileName)
  {
    byte[] result = null;
    string basePath = Path.Combine(AppEnvironment.GetPersistentPath(), StringTable.Get(-474620983));
    try
    {
      result = AppEnvironment.ReadFileBytes(basePath, fileName);
    }
    catch (Exception error_)
    {
      DebugLog.LogWarning(string.Format(StringTable.Get(-474623922), Path.Combine(basePath, fileName), error_), new object[0]);
      result = null;
    }
    return result;
  }

  private static T LoadFromDirectory<T>(string directory, string fileName)
  {
    T result;
    result = default(T);
    try
    {
      // Reading, decryption and parsing share one try, so a failure at any step logs the full path
      // and returns default(T).
      result = AppEnvironment.DeserializeSecure<T>(AppEnvironment.ReadFileBytes(directory, fileName), fileName);
    }
    catch (Exception error_)
    {
      DebugLog.LogWarning(string.Format(StringTable.Get(-474623922), Path.Combine(directory, fileName), error_), new object[0]);
      result = default(T);
    }
    return result;
  }

  private static byte[] ReadFileBytes(string directory, string fileName)
  {
    // Reads the whole file into memory in 512-byte chunks. Exceptions from opening or reading go
    // to the caller, and every caller shown here logs them.
    FileStream fileStream = File.OpenRead(Path.Combine(directory, fileName));
    MemoryStream memoryStream = new MemoryStream();
    byte[] array = new byte[512];
    int count = 0;
    while ((count = fileStream.Read(array, 0, array.Length)) > 0)
    {
      memoryStream.Write(array, 0, count);
    }
    fileStream.Close();
    return memoryStream.ToArray();
  }

  private static void WriteFileBytes(byte[] data, string directory, string fileName)
  {
    // FileMode.Create overwrites an existing file or creates a new one; the directory must already
    // exist.
    FileStream fileStream = File.Open(Path.Combine(directory, fileName), FileMode.Create);
    fileStream.Write(data, 0, data.Length);
    fileStream.Flush();
    fileStream.Close();
  }

  /// <summary>
  /// Logs the name of the screen about to be shown (FriendGiftList passes a dialog's name); what
  /// else it did with the name is not known.
  /// </summary>
  public static void LogScreenName(string screenName)
  {
    Debug.Log(screenName);
  }

  /// <summary>
  /// Cache filled by GetDeviceId; null or empty means it is not loaded yet.
  /// </summary>
  private static string deviceId;

  /// <summary>
  /// Cache for GetInstallId; only null triggers a load.
  /// </summary>
  private static string installId;

  /// <summary>
  /// Cache for GetPersistentPath; null or empty triggers a fresh read.
  /// </summary>
  private static string persistentPath;

  /// <summary>
  /// Cache for GetTemporaryPath, filled on first call.
  /// </summary>
  private static string temporaryPath;
}
