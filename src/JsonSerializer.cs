/*
 * Turns a value into encrypted bytes or Base64 text and back again. Saving goes JSON, then UTF-8,
 * then gzip at best compression, then a block cipher keyed by the UTF-8 bytes of the key. Loading
 * reverses these steps in the opposite order. Both directions must use the same key string.
 */
using System.Text;
using System.IO;

public static class JsonSerializer
{
    /// <summary>
    /// Each call builds a fresh cipher, so no bytes remain buffered from an earlier message.
    /// </summary>
    static CipherTransform CreateCipher(string key, bool forEncryption)
    {
        var bs = Encoding.UTF8.GetBytes(key);
        CipherTransform cipher = new BlockBufferStream(new TeaEncryptor());
        cipher.Encode(forEncryption, new BinaryPayload(bs));
        return cipher;
    }
    /// <summary>
    /// Sizes the array for input plus buffered bytes, writes the whole blocks, then flushes the
    /// tail at offset len, which also resets the cipher. The copy trims the array to the bytes
    /// actually written.
    /// </summary>
    static byte[] Process(CipherTransform cipher, byte[] data, int off, int length)
    {
        var arr = new byte[cipher.Encode(length)];
        var len = cipher.Encode(data, off, length, arr, 0);
        len += cipher.Encode(arr, len);
        var result = new byte[len];
        System.Array.Copy(arr, 0, result, 0, len);
        return result;
    }

    public static string SerializeToBase64<T>(T value, string key)
    {
        var bs = SerializeEncrypted<T>(value, key);
        return System.Convert.ToBase64String(bs);
    }

    public static T DeserializeFromBase64<T>(string text, string key)
    {
        var bs = System.Convert.FromBase64String(text);
        return DeserializeEncrypted<T>(bs, key);
    }

    public static byte[] SerializeEncrypted<T>(T value, string key)
    {
        var ms = new MemoryStream();
        var zlib = new GzipStream(ms, EncodingMode.Compress);
        zlib.SetStrategy(FlushOptions.BestCompression);
        var bytes = Encoding.UTF8.GetBytes(JsonHelper.SerializeGeneric<T>(value));
        zlib.Write(bytes, 0, bytes.Length);
        zlib.Flush();
        // The gzip stream is flushed and closed before the memory stream is read, so the last
        // compressed bytes are included.
        zlib.Close();
        var cipher = CreateCipher(key, true);
        bytes = ms.ToArray();
        return Process(cipher, bytes, 0, bytes.Length);
    }
    
    public static T DeserializeEncrypted<T>(byte[] data, string key)
    {
        TextReader txt;
        {
            var deciper = CreateCipher(key, false);
            // Decrypts first, then decompresses and reads the text as UTF-8.
            var bytes = Process(deciper, data, 0, data.Length);
            var ms = new MemoryStream(bytes);
            var zlib = new GzipStream(ms, EncodingMode.Decompress);
            txt = new StreamReader(zlib);
        }
        var result = JsonHelper.DeserializeGeneric<T>(txt.ReadToEnd());
        txt.Close();
        return result;
    }
}
