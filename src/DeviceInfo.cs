using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Device details, serialized under single-letter keys. Changing a key changes the serialized form.
/// </summary>
public sealed class DeviceInfo
{
    [StringKey("A")]
    public string Model;

    [StringKey("B")]
    public string DeviceName;

    [StringKey("C")]
    public string OperatingSystem;

    [StringKey("D")]
    public int ProcessorCount;

    [StringKey("E")]
    public string ProcessorType;

    [StringKey("F")]
    public int SystemMemory;

    [StringKey("G")]
    public string Language;

    [StringKey("H")]
    public string GraphicsDeviceName;

    [StringKey("I")]
    public string GraphicsDeviceVersion;

    [StringKey("J")]
    public int GraphicsMemorySize;

    [StringKey("K")]
    public int GraphicsFieldK;

    [StringKey("L")]
    public int ShaderLevel;

    [StringKey("M")]
    public int MaxTextureSize;

    [StringKey("O")]
    public int Capabilities;

    [StringKey("P")]
    public string[] MacAddresses;

    [StringKey("Q")]
    public String BuildSerial;

    [StringKey("R")]
    public String BuildBoard;

    [StringKey("T")]
    public string AdvertisingId;

    /// <summary>
    /// Each Read method returns an empty string when the Android call fails, including on platforms
    /// without Java.
    /// </summary>
    public static string ReadDeviceId()
    {
        string deviceId = String.Empty;

        try
        {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var contentResolver = activity.Call<AndroidJavaObject>("getContentResolver");
            var secure = new AndroidJavaClass("android.provider.Settings$Secure");
            // Reads the Settings.Secure "android_id" value through the current activity's
            // ContentResolver.
            deviceId = secure.CallStatic<String>("getString", contentResolver, "android_id");
        }
        catch
        {
            deviceId = String.Empty;
        }

        return deviceId;
    }

    public static string ReadInstallerName()
    {
        string value = String.Empty;

        try
        {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var system = activity.Call<AndroidJavaObject>("getSystemService", new object[] { StringTable.igx(-474685061) });
            value = system.Call<String>(StringTable.igx(-474685065));
        }
        catch
        {
            value = String.Empty;
        }

        return value;
    }

    public static string ReadSecondaryId()
    {
        string value = String.Empty;

        try
        {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            // Gets the connectivity service and reads the subtype name of the active network. With
            // no active network the call fails and the result is empty.
            var system = activity.Call<AndroidJavaObject>("getSystemService", new object[] { "connectivity" });
            var info = system.Call<AndroidJavaObject>("getActiveNetworkInfo");
            value = info.Call<String>("getSubtypeName");
        }
        catch
        {
            value = String.Empty;
        }

        return value;
    }

    public static string ReadSerial()
    {
        string abi = String.Empty;

        try
        {
            // The Build class statics CPU_ABI and CPU_ABI2 are read here and in ReadBoardName.
            AndroidJavaClass Build_VERSION = new AndroidJavaClass("android.os.Build");
            abi = Build_VERSION.GetStatic<String>("CPU_ABI");
        }
        catch
        {
            abi = String.Empty;
        }

        return abi;
    }

    public static string ReadBoardName()
    {
        string abi2 = String.Empty;

        try
        {
            AndroidJavaClass Build_VERSION = new AndroidJavaClass("android.os.Build");
            abi2 = Build_VERSION.GetStatic<String>("CPU_ABI2");
        }
        catch
        {
            abi2 = String.Empty;
        }

        return abi2;
    }

    public static string ReadAdvertisingId()
    {
        string value = String.Empty;

        try
        {
            var unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            var info = activity.Call<AndroidJavaObject>(StringTable.igx(-474684937));
            value = info.Get<String>(StringTable.igx(-474684964));
        }
        catch
        {
            value = String.Empty;
        }

        return value;
    }

    /// <summary>
    /// Returns null, not an empty array, when neither value could be read.
    /// </summary>
    public static string[] ReadNetworkAddresses()
    {
        string[] addresses = null;
        var entries = new List<string>();

        string installer = ReadInstallerName();
        if (!String.IsNullOrEmpty(installer))
        {
            entries.Add("min_freq:" + installer);
        }

        string secondary = ReadSecondaryId();
        if (!String.IsNullOrEmpty(secondary))
        {
            // Newlines are removed so the entry stays on one line.
            entries.Add("max_freq:" + secondary.Replace("\n", String.Empty));
        }

        if (entries.Count > 0)
        {
            addresses = entries.ToArray();
        }

        return addresses;
    }

    /// <summary>
    /// Unity SystemInfo values are read directly. The Android-specific fields fall back to empty
    /// strings or null.
    /// </summary>
    public static DeviceInfo Collect()
    {
        DeviceInfo device = new DeviceInfo();
        device.Model = SystemInfo.deviceModel;
        device.DeviceName = SystemInfo.deviceName;
        device.OperatingSystem = SystemInfo.operatingSystem;
        device.ProcessorCount = SystemInfo.processorCount;
        device.ProcessorType = SystemInfo.processorType;
        device.SystemMemory = SystemInfo.systemMemorySize;
        device.Language = Application.systemLanguage.ToString();

        device.GraphicsDeviceName = SystemInfo.graphicsDeviceName;
        device.GraphicsDeviceVersion = SystemInfo.graphicsDeviceVersion;
        device.GraphicsMemorySize = SystemInfo.graphicsMemorySize;
        device.ShaderLevel = SystemInfo.graphicsShaderLevel;
        device.MaxTextureSize = SystemInfo.maxTextureSize;

        device.MacAddresses = ReadNetworkAddresses();
        device.BuildSerial = ReadSerial();
        device.BuildBoard = ReadBoardName();
        device.AdvertisingId = ReadAdvertisingId();

        // Capabilities is a bit set. Each supported feature ORs in its own bit, and bit 11 is
        // always set.
        if (SystemInfo.supports3DTextures)
        {
            device.Capabilities |= 1 << 0;
        }

        if (SystemInfo.supportsAccelerometer)
        {
            device.Capabilities |= 1 << 1;
        }

        if (SystemInfo.supportsComputeShaders)
        {
            device.Capabilities |= 1 << 2;
        }

        if (SystemInfo.supportsGyroscope)
        {
            device.Capabilities |= 1 << 3;
        }

        if (SystemInfo.supportsImageEffects)
        {
            device.Capabilities |= 1 << 4;
        }

        if (SystemInfo.supportsInstancing)
        {
            device.Capabilities |= 1 << 5;
        }

        if (SystemInfo.supportsLocationService)
        {
            device.Capabilities |= 1 << 6;
        }

        if (SystemInfo.supportsRenderTextures)
        {
            device.Capabilities |= 1 << 7;
        }

        if (SystemInfo.supportsRenderToCubemap)
        {
            device.Capabilities |= 1 << 8;
        }

        if (SystemInfo.supportsShadows)
        {
            device.Capabilities |= 1 << 9;
        }

        if (SystemInfo.supportsSparseTextures)
        {
            device.Capabilities |= 3 << 8;
        }

        device.Capabilities |= 1 << 11;

        if (SystemInfo.supportsVibration)
        {
            device.Capabilities |= 1 << 12;
        }

        return device;
    }
}
