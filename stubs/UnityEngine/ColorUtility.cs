// Stand-in for the engine's ColorUtility: colours as hexadecimal text.
namespace UnityEngine
{
	public static class ColorUtility
	{
		/// <summary>"RRGGBB", each channel rounded to 0..255.</summary>
		public static string ToHtmlStringRGB(Color color)
		{
			return string.Format("{0:X2}{1:X2}{2:X2}", Mathf.RoundToInt(Mathf.Clamp01(color.r) * 255f), Mathf.RoundToInt(Mathf.Clamp01(color.g) * 255f), Mathf.RoundToInt(Mathf.Clamp01(color.b) * 255f));
		}
	}
}
