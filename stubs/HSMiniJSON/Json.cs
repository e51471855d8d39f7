// Stand-in for the support SDK's MiniJSON: writes JSON through System.Text.Json.
namespace HSMiniJSON
{
	public static class Json
	{
		/// <summary>
		/// Dictionaries become objects, lists and arrays become arrays, strings, numbers, bools and null stay themselves.
		/// </summary>
		public static string Serialize(object obj)
		{
			return System.Text.Json.JsonSerializer.Serialize(obj);
		}
	}
}
