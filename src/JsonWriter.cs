/*
 * Turns an object graph into JSON text in one StringBuilder, with a single recursive WriteValue
 * that picks a writer by runtime type. Objects are written from their reflected member accessors,
 * and dictionaries, lists and primitives are written inline. When the canBuild flag is set, each
 * object type gets a small numeric id, and Serialize places a table of those ids ahead of the
 * members. To make room for that table, the first object splits the buffer in two. A writer
 * instance holds depth and type-table state, so it serves one Serialize call. The same file also
 * holds small byte and text helpers and a lock-guarded size counter used for logging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

internal sealed class JsonWriter
{
	int _currentDepth;
	FeatureFlags2 _params;
	bool _useEscapedUnicode = false;
	bool _globalTypesStarted;
	StringBuilder _output = new StringBuilder();
	StringBuilder _before = new StringBuilder();
	/// <summary>
	/// Counts nested objects only; arrays and dictionaries do not add depth, so an eleventh nested
	/// object throws.
	/// </summary>
	readonly int _maxDepth = 10;
	/// <summary>
	/// Maps an assembly-qualified type name to its id; ids are Count + 1 at insertion, so the first
	/// type gets 1, the second 2.
	/// </summary>
	Dictionary<string, int> _globalTypes = new Dictionary<string, int>();

	internal JsonWriter(FeatureFlags2 param)
	{
		_params = param;
		_useEscapedUnicode = _params.canSpeedUp;
	}

	internal string Serialize(object obj)
	{
		this.WriteValue(obj);

		string str = string.Empty;
		// _before only holds text when WriteObject split the buffer, which needs canBuild and at
		// least one object; in every other case the plain output is returned.
		if (_params.canBuild && _globalTypes != null && _globalTypes.Count > 0)
		{
			// _before already ends with the first object's '{' (and anything written before it),
			// so the type table lands just inside that brace, ahead of the object's members.
			StringBuilder b = _before;
			b.Append(StringTable.igx(-474698483));
			bool pendingSeparator = false;
			foreach (KeyValuePair<string, int> kv in _globalTypes)
			{
				if (pendingSeparator) b.Append(',');
				pendingSeparator = true;
				b.Append('"');
				b.Append(kv.Key);
				b.Append(StringTable.igx(-474698611));
				b.Append(kv.Value);
				b.Append('"');
			}

			b.Append(StringTable.igx(-474698478));
			b.Append(_output.ToString());
			str = b.ToString();
		}
		else
			str = _output.ToString();
		return str;
	}

	void WriteValue(object obj)
	{
		// The order of these checks matters. Strings take the escaping path, DateTime takes its
		// own format, and string-keyed generic dictionaries become objects while other
		// dictionaries become arrays. byte[] is tested before the general Array case so it becomes
		// base64. Enums fall through to WriteEnum because they match none of the numeric types.
		if (obj == null || obj is DBNull)
			_output.Append(StringTable.igx(-474614242));

		else if (obj is string || obj is char)
			WriteString(obj.ToString());

		else if (obj is Guid)
			WriteGuid((Guid)obj);

		else if (obj is bool)
			_output.Append(((bool)obj) ? StringTable.igx(-474614269) : StringTable.igx(-474614217));

		else if (obj is int || obj is long || obj is double ||
				 obj is decimal || obj is float ||
				 obj is byte || obj is short ||
				 obj is sbyte || obj is ushort ||
				 obj is uint || obj is ulong)
			_output.Append(((IConvertible)obj).ToString(NumberFormatInfo.InvariantInfo));

		else if (obj is DateTime)
			WriteDateTime((DateTime)obj);
		else if (obj is IDictionary && TypeExtensions.IsGeneric(obj.GetType()) && obj.GetType().GetGenericArguments()[0] == typeof(string))
			WriteStringDictionary((IDictionary)obj);
		else if (obj is IDictionary)
			WriteDictionary((IDictionary)obj);
		else if (obj is byte[])
			WriteBytes((byte[])obj);

		else if (obj is Array || obj is IList || obj is ICollection)
			WriteArray((IEnumerable)obj);

		else if (obj is Enum)
			WriteEnum((Enum)obj);

		else
			WriteObject(obj);
	}

	void WriteEnum(Enum e)
	{
		WriteStringFast(e.ToString());
	}

	void WriteGuid(Guid g)
	{
		// A Guid is written as its text form by default, or as base64 of its 16 bytes when
		// canDefend is set.
		if (_params.canDefend == false)
			WriteStringFast(g.ToString());
		else
			WriteBytes(g.ToByteArray());
	}

	void WriteObject(object obj)
	{
		if (_params.canBuild == false)
			_output.Append('{');
		else
		{
			// On the first object only, the text written so far, including this '{', is moved to
			// _before and a fresh buffer is started, so Serialize can later insert the type table
			// between the two.
			if (!_globalTypesStarted)
			{
				_output.Append('{');
				_before = _output;
				_output = new StringBuilder();
			}
			else
				_output.Append('{');
		}
		_globalTypesStarted = true;

		_currentDepth++;
		if (_currentDepth > _maxDepth)
			throw new Exception(StringTable.igx(-474698251) + _maxDepth);

		Dictionary<string, string> map = new Dictionary<string, string>();
		Type t = obj.GetType();
		bool append = false;
		// With isLocked, a type member is written first: the full type name, or with canBuild its
		// numeric id. Setting append then makes the first real member get a leading comma.
		if (_params.isLocked)
		{
			if (_params.canBuild == false)
				WritePairFast(StringTable.igx(-474698418), TypeReflectionCache.Instance.GetAssemblyQualifiedName(t));
			else
			{
				int types = 0;
				string ct = TypeReflectionCache.Instance.GetAssemblyQualifiedName(t);
				if (_globalTypes.TryGetValue(ct, out types) == false)
				{
					types = _globalTypes.Count + 1;
					_globalTypes.Add(ct, types);
				}
				WritePairFast(StringTable.igx(-474698418), types.ToString());
			}
			append = true;
		}

		List<ServiceBinding> a = TypeReflectionCache.Instance.GetMemberAccessors(t);
		foreach (ServiceBinding p in a)
		{
			object o = p.Binding.Invoke(obj);

			// Null members are left out unless canUpgrade is set; skipping here, before the comma,
			// keeps the separator count right.
			if ((o == null || o is DBNull) && _params.canUpgrade == false)
				continue;
			if (append)
				_output.Append(',');
			WritePair(p.Key, o);
			// Members whose runtime type is exactly System.Object are gathered here and written
			// after the members as an extra string dictionary.
			if (o != null && _params.isLocked)
			{
				Type tt = o.GetType();
				if (tt == typeof(System.Object))
					map.Add(p.Key, tt.ToString());
			}
			append = true;
		}
		if (map.Count > 0 && _params.isLocked)
		{
			_output.Append(StringTable.igx(-474698332));
			WriteStringDictionary(map);
		}
		_output.Append('}');
		_currentDepth--;
	}

	void WritePairFast(string name, string value)
	{
		// With canUpgrade a null value is still written; Append(null) adds nothing, so it comes
		// out as an empty quoted string.
		if (value == null && _params.canUpgrade == false)
			return;

		WriteStringFast(name);

		_output.Append(':');

		WriteStringFast(value);

	}

	void WritePair(string name, object value)
	{
		// This check is repeated by callers before they write separators, since returning here
		// alone would leave a dangling comma.
		if ((value == null || value is DBNull) && _params.canUpgrade == false)
			return;

		WriteStringFast(name);

		_output.Append(':');

		WriteValue(value);
	}

	void WriteArray(IEnumerable array)
	{
		_output.Append('[');

		bool pendingSeperator = false;
		foreach (object obj in array)
		{
			if (pendingSeperator) _output.Append(',');

			WriteValue(obj);

			pendingSeperator = true;
		}
		_output.Append(']');
	}

	/// <summary>
	/// Keys are cast to string, so only dictionaries with string keys can come here: the
	/// string-keyed generic case or the type map.
	/// </summary>
	void WriteStringDictionary(IDictionary dic)
	{
		_output.Append('{');

		bool pendingSeparator = false;

		foreach (DictionaryEntry entry in dic)
		{
			// Skipping nulls before the separator keeps commas balanced; WritePair would skip them
			// too, but only after the comma.
			if ((entry.Value == null || entry.Value is DBNull) && _params.canUpgrade == false)
				continue;
			if (pendingSeparator) _output.Append(',');

			WritePair((string)entry.Key, entry.Value);

			pendingSeparator = true;
		}
		_output.Append('}');
	}

	/// <summary>
	/// Each entry becomes a two-member object inside a JSON array, so keys of any type survive as
	/// values rather than being forced into property names.
	/// </summary>
	void WriteDictionary(IDictionary dic)
	{
		_output.Append('[');

		bool pendingSeparator = false;

		foreach (DictionaryEntry entry in dic)
		{
			if (pendingSeparator)
				_output.Append(',');

			_output.Append('{');
			WritePair(StringTable.igx(-474698443), entry.Key);
			_output.Append(',');
			// The value member is written even when null, since the reader looks up both members.
			WriteStringFast(StringTable.igx(-474612996));
			_output.Append(':');
			WriteValue(entry.Value);
			_output.Append('}');

			pendingSeparator = true;
		}
		_output.Append(']');
	}

	/// <summary>
	/// Writes text between quotes with no escaping, so callers must only pass strings without
	/// quotes or backslashes: names, enum names, Guid text and base64.
	/// </summary>
	void WriteStringFast(string s)
	{
		_output.Append('\"');
		_output.Append(s);
		_output.Append('\"');
	}

	void WriteString(string s)
	{
		_output.Append('\"');

		// start marks the first character of the current run of characters that need no escaping.
		// A run is copied with one Append when an escaped character or the end is reached. For
		// example, "a\tb" flushes "a" at the tab, writes the tab escape, then flushes "b" after
		// the loop.
		int start = -1;
		for (int i = 0; i < s.Length; ++i)
		{
			char c = s[i];

			// In escaped mode only printable ASCII other than quote and backslash passes through
			// as is; everything else, including all non-ASCII characters, is escaped.
			if (_useEscapedUnicode)
			{
				if (c >= ' ' && c < 128 && c != '\"' && c != '\\')
				{
					if (start == -1)
						start = i;

					continue;
				}
			}
			else
			{
				// In plain mode only tab, CR, LF, quote and backslash break a run; other control
				// characters reach the default case and are appended raw.
				if (c != '\t' && c != '\n' && c != '\r' && c != '\"' && c != '\\')
				{
					if (start == -1)
						start = i;

					continue;
				}
			}

			if (start != -1)
			{
				_output.Append(s, start, i - start);
				start = -1;
			}

			switch (c)
			{
				case '\t': _output.Append(StringTable.igx(-474614049)); break;
				case '\r': _output.Append(StringTable.igx(-474614074)); break;
				case '\n': _output.Append(StringTable.igx(-474614071)); break;
				case '"':
				case '\\': _output.Append('\\'); _output.Append(c); break;
				default:
					if (_useEscapedUnicode)
					{
						// Writes the character code in hex using the format string from
						// StringTable.
						_output.Append(StringTable.igx(-474614060)); _output.Append(((int)c).ToString(StringTable.igx(-474698313), NumberFormatInfo.InvariantInfo));
					}
					else _output.Append(c);
					break;
			}
		}

		if (start != -1)
			_output.Append(s, start, s.Length - start);

		_output.Append('\"');
	}

	void WriteDateTime(DateTime dateTime)
	{
		DateTime dt = dateTime;
		// With canGather the time is converted to universal time and marked with a trailing 'Z';
		// otherwise it is written as is, with no offset.
		if (_params.canGather)
			dt = DateTimeConverter.ToUniversalSafe(dateTime);


		_output.Append('\"');
		_output.Append(dt.Year.ToString(StringTable.igx(-474698261), NumberFormatInfo.InvariantInfo));
		_output.Append('-');
		_output.Append(dt.Month.ToString(StringTable.igx(-474698266), NumberFormatInfo.InvariantInfo));
		_output.Append('-');
		_output.Append(dt.Day.ToString(StringTable.igx(-474698266), NumberFormatInfo.InvariantInfo));
		_output.Append(' ');
		_output.Append(dt.Hour.ToString(StringTable.igx(-474698266), NumberFormatInfo.InvariantInfo));
		_output.Append(':');
		_output.Append(dt.Minute.ToString(StringTable.igx(-474698266), NumberFormatInfo.InvariantInfo));
		_output.Append(':');
		_output.Append(dt.Second.ToString(StringTable.igx(-474698266), NumberFormatInfo.InvariantInfo));
		_output.Append('.');
		_output.Append(dt.Millisecond.ToString(StringTable.igx(-474698241), NumberFormatInfo.InvariantInfo));

		if (_params.canGather)
			_output.Append('Z');

		_output.Append('\"');
	}

	void WriteBytes(byte[] bytes)
	{
		WriteStringFast(Convert.ToBase64String(bytes, 0, bytes.Length));
	}
}

internal sealed class ByteHelpers
{
	#region [   HELPERS   ]
	/// <summary>
	/// Casting to uint makes the shift fill with zeros: UnsignedShiftRight(-1, 28) gives 15, where
	/// a signed shift would give -1.
	/// </summary>
	public static int UnsignedShiftRight(int a, int b)
	{
		return (int)(((uint)a) >> b);
	}

	/// <summary>
	/// Reads up to count characters into the same positions of buffer and keeps only the low 8 bits
	/// of each. It returns -1 once the reader is exhausted and 0 for an empty buffer.
	/// </summary>
	public static int ReadBytesFromText(System.IO.TextReader reader, byte[] buffer, int index, int count)
	{
		if (buffer.Length == 0)
			return 0;
		// The char buffer matches the length of buffer, so index + count must fit within buffer as
		// well.
		char[] cbuffer = new char[buffer.Length];
		int l = reader.Read(cbuffer, index, count);
		if (l == 0) return -1;
		for (int i = index; i < index + l; i++)
			buffer[i] = (byte)cbuffer[i];

		return l;
	}

	internal static byte[] GetUtf8Bytes(string s)
	{
		return Encoding.UTF8.GetBytes(s);
	}

	internal static char[] GetUtf8Chars(byte[] b)
	{
		return Encoding.UTF8.GetChars(b);
	}
	#endregion
}

public sealed class PerformanceStats
{
	long _jsonBytesIn;
	long _reflectionBytesIn;
	long _jsonBytesOut;
	long _reflectionBytesOut;

	/// <summary>
	/// Both methods update one shared instance under its lock and log running totals. RecordLoad
	/// adds to the Out totals and logs reflection before JSON, with the ratio reflection/JSON.
	/// RecordSave adds to the In totals and logs JSON before reflection, with the ratio
	/// JSON/reflection. A zero divisor gives infinity or NaN in float division rather than an
	/// exception.
	/// </summary>
	public static void RecordLoad(long jsonSize, long reflectionSize)
	{
		lock (_profiler)
		{
			_profiler._jsonBytesOut += jsonSize;
			_profiler._reflectionBytesOut += reflectionSize;
			DebugLog.Write(StringTable.igx(-474623385), string.Format(StringTable.igx(-474623372), _profiler._reflectionBytesOut, _profiler._jsonBytesOut, (float)_profiler._reflectionBytesOut / (float)_profiler._jsonBytesOut));
		}
	}

	public static void RecordSave(long jsonSize, long reflectionSize)
	{
		lock (_profiler)
		{
			_profiler._jsonBytesIn += jsonSize;
			_profiler._reflectionBytesIn += reflectionSize;
			DebugLog.Write(StringTable.igx(-474623393), string.Format(StringTable.igx(-474623372), _profiler._jsonBytesIn, _profiler._reflectionBytesIn, (float)_profiler._jsonBytesIn / (float)_profiler._reflectionBytesIn));
		}
	}

	static PerformanceStats _profiler = new PerformanceStats();
}
