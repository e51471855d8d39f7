/*
 * Pretty-prints a JSON string in one pass. Outside quotes, it breaks lines after openers and
 * commas and before closers, indents by depth using indentUnit, drops whitespace and pads colons.
 * Inside quotes, each character is copied unchanged. The quote state remembers which quote
 * character, single or double, opened the string.
 */
using System;
using System.Text;

internal static class JsonFormatter
{
    public static string indentUnit = "  ";

    public static void AppendIndent(StringBuilder builder, int depth)
    {
        for (; depth > 0; depth--)
        {
            builder.Append(indentUnit);
        }
    }

    /// <summary>
    /// Counts the backslashes directly before index, and an odd count means escaped: with two
    /// backslashes before a quote, the quote is not escaped.
    /// </summary>
    public static bool IsEscaped(StringBuilder builder, int index)
    {
        var escaped = false;
		while(index > 0 && builder[--index] == '\\') {
            escaped = !escaped;
		}
		return escaped;
    }

    public static string FormatJson(string json)
    {
        var b = new StringBuilder(json.Length * 2);
		char? quote = null;
        int depth;
        int i;
        for(depth = 0, i = 0; i < json.Length; ++i) {
			var ch = json[i];
			switch(ch) {
				case '[':
				case '{':
                    b.Append(ch);
					if (!quote.HasValue) {
						b.AppendLine();
						AppendIndent(b, ++depth);
                    }
					break;
				case ']':
				case '}':
					if (quote.HasValue) {
						b.Append(ch);
                    }else {
                        b.AppendLine();
						// Depth drops before indenting, so the closer lines up with the line that
						// held its opener.
						AppendIndent(b, --depth);
						b.Append(ch);
                    }
					break;
				case '"':
				case '\'':
					b.Append(ch);
					if (quote.HasValue) {
						// b.Length - 1 is the quote just appended, so IsEscaped looks at the
						// backslashes before it; a quote of the other kind does not end the
						// string.
						if(ch == quote.Value && !IsEscaped(b, b.Length - 1))
							quote = null;
                    }else {
						quote = ch;
                    }
					break;
				case ',':
                    b.Append(ch);
					if (!quote.HasValue) {
						b.AppendLine();
						AppendIndent(b, depth);
                    }
					break;
				case ':':
					if (quote.HasValue) {
                        b.Append(ch);
                    }else {
                        // A colon outside a string is written out followed by a single space.
                        b.Append(": ");
                    }
					break;
				default:
					// Whitespace outside strings is dropped, so any existing layout is replaced.
					if (quote.HasValue || !Char.IsWhiteSpace(ch))
					{
                        b.Append(ch);
					}
					break;
			}
		}
		return b.ToString();
    }
}
