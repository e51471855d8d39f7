using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

/// <summary>
/// Reads JSON text into plain values: objects become Dictionary&lt;string, object&gt;, arrays
/// List&lt;object&gt;, whole numbers long, other numbers double, then string, bool and null. With
/// ignoreCase the object keys are looked up without regard to case.
/// </summary>
public sealed class JsonParser
{
	private readonly string text;
	private readonly bool ignoreCase;
	private int position;

	public JsonParser(string text, bool ignoreCase)
	{
		this.text = text;
		this.ignoreCase = ignoreCase;
	}

	/// <summary>
	/// Parses the whole text as one value; anything but white space after it is an error.
	/// </summary>
	public object Parse()
	{
		object value = ReadValue();
		SkipWhiteSpace();
		if (position < text.Length)
			throw Error("end of text");
		return value;
	}

	private object ReadValue()
	{
		SkipWhiteSpace();
		if (position >= text.Length)
			throw Error("a value");
		char c = text[position];
		if (c == '{')
			return ReadObject();
		if (c == '[')
			return ReadArray();
		if (c == '"')
			return ReadString();
		if (c == '-' || (c >= '0' && c <= '9'))
			return ReadNumber();
		if (Accept("true"))
			return true;
		if (Accept("false"))
			return false;
		if (Accept("null"))
			return null;
		throw Error("a value");
	}

	private Dictionary<string, object> ReadObject()
	{
		var result = new Dictionary<string, object>(ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
		position++;
		SkipWhiteSpace();
		if (Next('}'))
			return result;
		do
		{
			SkipWhiteSpace();
			if (position >= text.Length || text[position] != '"')
				throw Error("a key");
			string key = ReadString();
			SkipWhiteSpace();
			if (!Next(':'))
				throw Error("':'");
			result[key] = ReadValue();
			SkipWhiteSpace();
		}
		while (Next(','));
		if (!Next('}'))
			throw Error("',' or '}'");
		return result;
	}

	private List<object> ReadArray()
	{
		var result = new List<object>();
		position++;
		SkipWhiteSpace();
		if (Next(']'))
			return result;
		do
		{
			result.Add(ReadValue());
			SkipWhiteSpace();
		}
		while (Next(','));
		if (!Next(']'))
			throw Error("',' or ']'");
		return result;
	}

	private string ReadString()
	{
		var result = new StringBuilder();
		position++;
		while (position < text.Length)
		{
			char c = text[position++];
			if (c == '"')
				return result.ToString();
			if (c != '\\')
			{
				result.Append(c);
				continue;
			}
			if (position >= text.Length)
				break;
			c = text[position++];
			switch (c)
			{
				case 'b': result.Append('\b'); break;
				case 'f': result.Append('\f'); break;
				case 'n': result.Append('\n'); break;
				case 'r': result.Append('\r'); break;
				case 't': result.Append('\t'); break;
				case 'u':
					if (position + 4 > text.Length || !int.TryParse(text.Substring(position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out int code))
						throw Error("four hex digits");
					result.Append((char)code);
					position += 4;
					break;
				default: result.Append(c); break;
			}
		}
		throw Error("'\"'");
	}

	private object ReadNumber()
	{
		int start = position;
		bool whole = true;
		while (position < text.Length && "+-0123456789.eE".IndexOf(text[position]) >= 0)
		{
			if (text[position] == '.' || text[position] == 'e' || text[position] == 'E')
				whole = false;
			position++;
		}
		string number = text.Substring(start, position - start);
		if (whole && long.TryParse(number, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out long integer))
			return integer;
		if (double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out double real))
			return real;
		position = start;
		throw Error("a number");
	}

	private void SkipWhiteSpace()
	{
		while (position < text.Length && char.IsWhiteSpace(text[position]))
			position++;
	}

	private bool Next(char c)
	{
		if (position < text.Length && text[position] == c)
		{
			position++;
			return true;
		}
		return false;
	}

	private bool Accept(string word)
	{
		if (string.CompareOrdinal(text, position, word, 0, word.Length) != 0)
			return false;
		position += word.Length;
		return true;
	}

	private FormatException Error(string expected)
	{
		return new FormatException("JSON: expected " + expected + " at " + position);
	}
}
