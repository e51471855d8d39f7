// Stand-in for the engine's LayerMask: layer names of the engine's built-in layers and the project's GUI layer.
namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "GUI" };

		public static int NameToLayer(string layerName)
		{
			return System.Array.IndexOf(s_Names, layerName);
		}
	}
}
