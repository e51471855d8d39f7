/*
 * Static helpers that turn strings, char arrays and byte arrays into each other. Some map each
 * byte to the char with the same code, others use the ASCII or UTF-8 encoders.
 */
using System.Text;

public sealed class ByteStringConverter
{
    /// <summary>
    /// The private constructor keeps the class from being instantiated.
    /// </summary>
    private ByteStringConverter()
    {
    }

    /// <summary>
    /// Uses string equality element by element, so a null input matches a null entry.
    /// </summary>
    internal static bool ContainsValue(string input, string[] array)
    {
        foreach (string value in array)
        {
            if (input == value)
            {
                return true;
            }
        }

        return false;
    }

    public static string BytesToString(byte[] bytes)
    {
        char[] chars = new char[bytes.Length];
        for(int i = 0; i < chars.Length; ++i)
        {
            // Each byte becomes the char with the same code, 0 to 255, with no encoding step.
            chars[i] = System.Convert.ToChar(bytes[i]);
        }
        return new string(chars);
    }

    public static byte[] CharsToBytes(char[] chars)
    {
        byte[] bytes = new byte[chars.Length];
        for(int i = 0; i < bytes.Length; ++i)
        {
            // Convert.ToByte throws OverflowException for any char above 255.
            bytes[i] = System.Convert.ToByte(chars[i]);
        }
        return bytes;
    }

    public static byte[] StringToBytes(string str)
    {
        byte[] bytes = new byte[str.Length];
        for (int i = 0; i < bytes.Length; ++i)
        {
            // Same mapping as CharsToBytes, one byte per string character.
            bytes[i] = System.Convert.ToByte(str[i]);
        }
        return bytes;
    }

    public static string BytesToAscii(byte[] bytes)
    {
        return Encoding.ASCII.GetString(bytes, 0, bytes.Length);
    }

    public static byte[] CharsToAscii(char[] chars)
    {
        // The ASCII encoder replaces chars outside 0 to 127 with '?'.
        return Encoding.ASCII.GetBytes(chars);
    }

    public static byte[] StringToAscii(string str)
    {
        return Encoding.ASCII.GetBytes(str);
    }

    public static string BytesToUtf8(byte[] bytes)
    {
        return Encoding.UTF8.GetString(bytes, 0, bytes.Length);
    }

    public static byte[] CharsToUtf8(char[] chars)
    {
        return Encoding.UTF8.GetBytes(chars);
    }

    public static byte[] StringToUtf8(string str)
    {
        return Encoding.UTF8.GetBytes(str);
    }
}
