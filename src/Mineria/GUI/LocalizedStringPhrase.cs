using System.Text.RegularExpressions;

namespace Mineria.GUI
{
	/// <summary>
	/// A localization key with its arguments, as the server sends it. The texts use Java format
	/// placeholders (%s, %1$d ...).
	/// </summary>
	public class LocalizedStringPhrase
	{
		[StringKey("A")]
		public string Key;
		[StringKey("B")]
		public object[] Args;

		public string Localize()
		{
			string text = JavaFormatToCSharp(Localization.Get(Key));
			return Args != null && Args.Length > 0 ? string.Format(text, Args) : text;
		}

		/// <summary>
		/// Turns Java placeholders into .NET ones: "%s of %s" gives "{0} of {1}", "%2$s %1$d"
		/// gives "{1} {0}", "%%" gives "%"; braces are escaped.
		/// </summary>
		public static string JavaFormatToCSharp(string format)
		{
			if (format == null)
			{
				return null;
			}
			int next = 0;
			return Regex.Replace(format.Replace("{", "{{").Replace("}", "}}"), @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.\d+)?([a-zA-Z%])", m => {
				if (m.Groups[2].Value == "%")
				{
					return "%";
				}
				if (m.Groups[2].Value == "n")
				{
					return "\n";
				}
				int index = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : next++;
				return "{" + index + "}";
			});
		}
	}
}
