// Stand-in for the engine's SystemInfo: a device without graphics or sensors, with fixed values but the machine's name, operating system and processor.
namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel { get { return "Standalone"; } }
		public static string deviceName { get { return "Standalone"; } }

		/// <summary>No device identifier here: the machine's name stands for one.</summary>
		public static string deviceUniqueIdentifier { get { return System.Environment.MachineName; } }
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
		public static int processorCount { get { return System.Environment.ProcessorCount; } }
		public static string processorType { get { return System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString(); } }
		public static int systemMemorySize { get { return 0; } }
		public static string graphicsDeviceName { get { return "None"; } }
		public static string graphicsDeviceVersion { get { return "None"; } }
		public static int graphicsMemorySize { get { return 0; } }
		public static int graphicsShaderLevel { get { return 0; } }
		public static int maxTextureSize { get { return 8192; } }
		public static bool supports3DTextures { get { return false; } }
		public static bool supportsAccelerometer { get { return false; } }
		public static bool supportsComputeShaders { get { return false; } }
		public static bool supportsGyroscope { get { return false; } }
		public static bool supportsImageEffects { get { return false; } }
		public static bool supportsInstancing { get { return false; } }
		public static bool supportsLocationService { get { return false; } }
		public static bool supportsRenderTextures { get { return false; } }
		public static bool supportsRenderToCubemap { get { return false; } }
		public static bool supportsShadows { get { return false; } }
		public static bool supportsSparseTextures { get { return false; } }
		public static bool supportsVibration { get { return false; } }
	}
}
