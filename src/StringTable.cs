/*
 * Returns strings by integer id, reading them on demand from an embedded manifest resource and
 * keeping results in an open-addressing cache. The static constructor inspects the stack frame
 * that triggered it, records CallerFlags and adds a check value to pendingSeed. The first uncached
 * lookup consumes pendingSeed to derive streamKey, opens the resource through ResourceReader and
 * reads its header. Each lookup then seeks to a position computed from the id and streamKey, reads
 * a flag word and a payload, unmasks the payload with a key-driven byte stream, optionally expands
 * it with Decompress, and turns it into text as single-byte characters or UTF-16. GetString holds
 * a lock on the cache for the whole lookup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

internal static class StringTable
{
    [Flags]
    private enum CallerFlags
    {
        None = 0,
        Unverified = 1,
        Reflection = 4,
        Trusted = 16
    }

    /// <summary>
    /// Also serves as the lock object for every lookup.
    /// </summary>
    private static StringCache cache;
    /// <summary>
    /// Accumulated while the reader is first set up, then compared with constants to choose between
    /// the output paths in DecryptString.
    /// </summary>
    private static int state;
    private static byte[] sharedKey;
    /// <summary>
    /// Written by the static constructor, then consumed and reset to zero when the reader is
    /// opened.
    /// </summary>
    private static int pendingSeed;
    private static ResourceReader reader;
    private static byte[] publicKeyToken;
    /// <summary>
    /// Kept so that later lookups can skip the key derivation while the reader stays open.
    /// </summary>
    private static int streamKey;
    /// <summary>
    /// A fixed per-entry key size read from the header. The value -1 makes each entry carry its own
    /// size.
    /// </summary>
    private static short keyLength;
    private static CallerFlags callerFlags;

    [MethodImpl(MethodImplOptions.NoInlining)]
    static StringTable()
    {
        // Frame 2 is read first, and frame 1 is used when no frame exists at that depth. depth is
        // set to 0 right after the frame is taken, so the later depth terms add nothing.
        int seed = 1657124372;
        int delta = seed ^ -1578181225;
        cache = new StringCache(636558117 - seed ^ delta);
        int depth = 2;
        StackTrace trace = new StackTrace();
        int frameIndex = depth;
        StackFrame frame = trace.GetFrame(depth);
        depth -= 2;
        if (frame == null)
        {
            trace = new StackTrace();
            frameIndex = 1;
            frame = trace.GetFrame(frameIndex);
        }
        int check = ~-(-~~-~-(-~~((seed ^ 243937231) + delta))) ^ -~~-~-~-(-~~(1303074697 + seed - delta));
        MethodBase method = frame == null ? null : frame.GetMethod();
        if (frame != null)
        {
            check ^= -~~-~-~-~-~(-1858844013 - seed ^ delta);
        }
        Type callerType = method == null ? null : method.DeclaringType;
        // There are three cases. A declaring type of RuntimeMethodHandle sets Reflection. No
        // declaring type lets IsTrustedCaller decide between Trusted and Unverified. Any other
        // type sets Trusted. Each branch folds a different constant into check.
        if (callerType == typeof(RuntimeMethodHandle))
        {
            callerFlags |= CallerFlags.Reflection;
            check ^= (seed ^ -1578182466) - delta + depth;
        }
        else if (callerType == null)
        {
            if (IsTrustedCaller(trace, frameIndex))
            {
                callerFlags = CallerFlags.Trusted | callerFlags;
                check ^= ~-(-~~-(-~-~~(-1617302355 - seed + delta))) - depth;
            }
            else
            {
                check ^= -~~-(-~-~~-~(seed ^ 1578218205 ^ delta));
                callerFlags = CallerFlags.Unverified | callerFlags;
            }
        }
        else
        {
            callerFlags = CallerFlags.Trusted | callerFlags;
            check ^= -~~-(-~-~~-~(-1617302355 - seed + delta)) - depth;
        }
        // check is added to pendingSeed rather than assigned, and it is only used when
        // DecryptString opens the reader.
        pendingSeed += check;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static string GetString(int id)
    {
        // A cache hit never touches the reader. Entries flagged to skip caching are decoded again
        // on every request.
        lock (cache)
        {
            string value = cache.Find(id);
            if (value != null)
            {
                return value;
            }
            return DecryptString(id, true);
        }
    }

    internal static string Get(int id) { return GetString(id); }
    internal static string igx(int id) { return GetString(id); }
    internal static string Lookup(int id) { return GetString(id); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string DecryptString(int id, bool cacheResult)
    {
        int seed = -1948714790;
        int delta = seed + 1947516005;
        // The loop repeats only for redirect entries, where the id is replaced by one read from
        // the resource and the lookup starts over.
        while (true)
        {
            int fileKey;
            // Setup runs when no reader is open, which means the first miss or any miss after the
            // reader has been closed. Otherwise the stored streamKey is reused.
            if (reader == null)
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                state |= -1945905635 - seed + delta;
                // The manifest resource name is built from the 16-bit halves of computed integers
                // rather than stored as a literal.
                StringBuilder nameBuilder = new StringBuilder();
                int part = seed ^ 1412722144 ^ delta;
                nameBuilder.Append((char)(part >> 16)).Append((char)part);
                part = -1412444636 - seed - delta;
                nameBuilder.Append((char)(part >> 16)).Append((char)part);
                part = (-1413443056 ^ seed) + delta;
                nameBuilder.Append((char)part).Append((char)(part >> 16));
                part = -1412772326 - seed - delta;
                nameBuilder.Append((char)(part >> 16)).Append((char)part);
                part = seed + -1807978008 + delta;
                nameBuilder.Append((char)part).Append((char)(part >> 16));
                part = -1949921773 - seed ^ delta;
                nameBuilder.Append((char)part);
                Stream resource = executingAssembly.GetManifestResourceStream(nameBuilder.ToString());

                // Repeats the stack-frame inspection done in the static constructor, but folds the
                // results into state instead of callerFlags.
                int depth = 2;
                StackTrace trace = new StackTrace();
                state ^= 1949920045 + seed + delta | depth;
                int frameIndex = depth;
                StackFrame frame = trace.GetFrame(depth);
                depth -= 2;
                if (frame == null)
                {
                    trace = new StackTrace();
                    frameIndex = 1;
                    frame = trace.GetFrame(frameIndex);
                }
                MethodBase method = frame == null ? null : frame.GetMethod();
                state ^= depth + (1949650277 ^ seed ^ delta);
                Type callerType = method == null ? null : method.DeclaringType;
                if (frame == null)
                {
                    state ^= -1947296690 - seed + delta;
                }
                bool suspicious = callerType == typeof(RuntimeMethodHandle);
                state ^= seed + 1947516101 ^ delta;
                if (!suspicious)
                {
                    suspicious = callerType == null;
                    if (suspicious)
                    {
                        if (IsTrustedCaller(trace, frameIndex))
                        {
                            suspicious = false;
                        }
                        else
                        {
                            state ^= (-1949475954 ^ seed) + delta;
                        }
                    }
                }
                if (suspicious == (trace != null))
                {
                    state = 32 ^ state;
                }
                state ^= -1949915853 - seed ^ delta | 1 + depth;

                reader = new ResourceReader(resource);
                // The first header value is a masked Int16. If it is zero, the next Int16 becomes
                // keyLength. If it is non-zero, it is the length of one shared key that is read
                // immediately and used for every entry.
                short prefix = (short)(reader.ReadInt16() ^ (short)(-~~-~-~-(-~~(1947489390 + seed - delta))));
                if (prefix == 0)
                {
                    keyLength = (short)(reader.ReadInt16() ^ (short)(-~~-(-~-~~(-1949919229 - seed ^ delta))));
                }
                else
                {
                    sharedKey = reader.ReadBytes(prefix);
                }
                // Stays null when the executing assembly has no public key token.
                publicKeyToken = GetPublicKeyToken(GetAssemblyName(executingAssembly));

                // pendingSeed is consumed once here and cleared.
                fileKey = pendingSeed;
                pendingSeed = 0;
                fileKey ^= seed + -310938671 + delta;
                int mixed = fileKey;
                int carry = 0;
                IteratorContainer.IntIterator iterator = new IteratorContainer.IntIterator(-1949913577 - seed - delta);
                iterator.current = fileKey;
                IEnumerableSource<int> enumerator = ((IteratorBase<int>)iterator).GetEnumerator();
                try
                {
                    while (((IRecord)enumerator).IsReady())
                    {
                        int value = enumerator.GetCurrent();
                        // Each iterator value folds into mixed through carry, and the final mixed
                        // value feeds factor, which adjusts fileKey.
                        mixed ^= carry - value << 2;
                        carry += mixed >> 3;
                    }
                }
                finally
                {
                    if (enumerator != null)
                    {
                        enumerator.Dispose();
                    }
                }
                int factor = mixed + (seed + -810411555 ^ delta) ^ (seed ^ -1376986510) - delta;
                fileKey ^= ~-~-(-~~-~((-2112899308 ^ seed) + delta));
                fileKey += (1949918868 + seed + delta) * factor % (-1977355860 - seed ^ delta);
                streamKey = fileKey;
                state = state & (seed + 1681478003 ^ delta) ^ -1947509217 - seed + delta;
                // If callerFlags has none of the masked bits set, state is forced to a fixed
                // value.
                if (((int)callerFlags & ~-~-(-~~-~((1949650422 ^ seed) - delta))) == 0)
                {
                    state = -1949952161 - seed ^ delta;
                }
            }
            else
            {
                fileKey = streamKey;
            }

            // When state holds this value, the lookup returns a fixed three-character string
            // without touching the resource.
            if (state == (seed ^ -1949692255) + delta)
            {
                char[] marker = new char[3];
                marker[0] = (char)(seed + 1947516093 - delta);
                marker[1] = '0';
                marker[2] = (char)(-1947515917 - seed + delta);
                return new string(marker);
            }

            // Entries are reached by seeking to a position computed from the id and fileKey, not
            // by scanning the resource.
            int position = id ^ (-1350581719 ^ seed ^ delta) ^ fileKey;
            position ^= -231532875 - seed - delta;
            reader.GetStream().Position = position;

            byte[] key;
            if (sharedKey != null)
            {
                key = sharedKey;
            }
            else
            {
                short keySize;
                if (keyLength == -1)
                {
                    // A per-entry size is masked with the position. A size of 0 gives a null key.
                    keySize = (short)(reader.ReadInt16() ^ (1947504099 + seed ^ delta) ^ position);
                }
                else
                {
                    keySize = keyLength;
                }
                if (keySize == 0)
                {
                    key = null;
                }
                else
                {
                    key = reader.ReadBytes(keySize);
                    for (int i = 0; i != key.Length; i++)
                    {
                        // Each key byte is XORed with one byte of streamKey, cycling through its
                        // four bytes. For example, i = 5 uses bits 8 to 15.
                        key[i] ^= (byte)(streamKey >> ((i & 3) << 3));
                    }
                }
            }

            int flags = reader.ReadInt32() ^ position ^ -~~-~-~-~((-261748238 ^ seed) + delta) ^ fileKey;
            // One exact flag value marks a redirect. The next four bytes form a new id with byte 1
            // highest, then bytes 3, 0 and 2, XORed with the negated redirectKey.
            if (flags == (seed + 1949913575 ^ delta))
            {
                byte[] target = reader.ReadBytes(4);
                int redirectKey = 272538929 - seed + delta ^ fileKey;
                id = (target[2] | target[3] << 16 | target[0] << 8 | target[1] << 24) ^ -redirectKey;
                string redirected = cache.Find(id);
                if (redirected != null)
                {
                    return redirected;
                }
                continue;
            }

            // Three masked bits carry options, and the bits left after the final mask are the
            // payload length in bytes.
            bool asciiOnly = (flags & (875908581 ^ seed ^ delta)) != 0;
            bool compressed = (flags & -1413042663 - seed - delta) != 0;
            bool skipIntern = (flags & (seed ^ 197833243) + delta) != 0;
            flags &= -2079015836 + seed - delta;

            byte[] data = reader.ReadBytes(flags);
            // Needs a key of at least three bytes, because key[0], key[1] and key[2] are all read.
            byte keyByte = key[1];
            int dataLength = data.Length;
            // The starting value is (dataLength + 11) XOR (keyByte + 7). For example, length 5 and
            // keyByte 2 give 16 ^ 9 = 25.
            byte previous = (byte)(dataLength + 11 ^ keyByte + 7);
            uint rolling = (key[0] | (uint)key[2] << 8) + ((uint)previous << 3);
            ushort keyStream = 0;
            // Every second byte advances rolling by a multiply-add step, and the upper 16 bits
            // supply two mask bytes: the low byte for even i and the high byte for odd i. Each
            // output byte also mixes in keyByte and 3 plus the previous encrypted byte, so every
            // byte depends on the one before it.
            for (int i = 0; i < dataLength; i++)
            {
                if ((i & 1) == 0)
                {
                    rolling = rolling * (uint)((seed ^ -1949469084) + delta) + (uint)(-1947382564 - seed - delta);
                    keyStream = (ushort)(rolling >> 16);
                }
                byte mask = (byte)keyStream;
                keyStream >>= 8;
                byte encrypted = data[i];
                data[i] = (byte)(keyByte ^ encrypted ^ 3 + previous ^ mask);
                previous = encrypted;
            }

            // A second pass XORs in the assembly's public key token, cycling its 8 bytes, with
            // each byte rotated left by 3. Whether it runs depends on both the token and state.
            if ((publicKeyToken != null) != !(state == (-1947063395 ^ seed) + delta))
            {
                for (int i = 0; i < flags; i++)
                {
                    byte tokenByte = publicKeyToken[7 & i];
                    tokenByte = (byte)(tokenByte << 3 | tokenByte >> 5);
                    data[i] = (byte)(data[i] ^ tokenByte);
                }
            }

            int check = state - 12;
            int length;
            byte[] plain;
            if (!compressed)
            {
                length = flags;
                plain = data;
            }
            else
            {
                // A compressed payload starts with its expanded length, with byte 1 highest, then
                // bytes 0, 3 and 2. The packed data begins at offset 4.
                length = data[2] | data[0] << 16 | data[3] << 8 | data[1] << 24;
                plain = new byte[length];
                Decompress(data, 4, plain);
            }

            string result;
            // The single-byte path widens each byte to a char. Otherwise the bytes are read as
            // little-endian UTF-16.
            if (asciiOnly && check == seed + 1949123807 - delta)
            {
                char[] chars = new char[length];
                for (int i = 0; i < length; i++)
                {
                    chars[i] = (char)plain[i];
                }
                result = new string(chars);
            }
            else
            {
                result = Encoding.Unicode.GetString(plain, 0, plain.Length);
            }

            check += -1947515878 - seed + delta + (check & 3) << 5;
            // When check misses this value, the decoded text is replaced by a number formatted
            // with a one-character format string.
            if (check != (1949160831 ^ seed ^ delta))
            {
                int number = flags + id ^ seed + 1950850143 + delta ^ check & (-1949914868 - seed ^ delta);
                StringBuilder format = new StringBuilder();
                int formatChar = (seed ^ 1949650253) - delta;
                format.Append((char)(byte)formatChar);
                result = number.ToString(format.ToString());
            }

            if (!skipIntern && cacheResult)
            {
                // Interned strings are cached. Once the cache count reaches a fixed value, the
                // reader and key material are released, and the next miss runs setup again.
                result = string.Intern(result);
                cache.Insert(id, result);
                if (cache.GetCount() == seed + 1949917305 + delta)
                {
                    reader.Close();
                    reader = null;
                    sharedKey = null;
                    publicKeyToken = null;
                }
            }
            return result;
        }
    }

    private static AssemblyName GetAssemblyName(Assembly assembly)
    {
        try
        {
            // GetName can throw, in which case the name is parsed from FullName instead.
            return assembly.GetName();
        }
        catch
        {
            return new AssemblyName(assembly.FullName);
        }
    }

    private static byte[] GetPublicKeyToken(AssemblyName name)
    {
        byte[] token = name.GetPublicKeyToken();
        // An empty token is turned into null, so callers only need to test for null.
        if (token != null && token.Length == 0)
        {
            token = null;
        }
        return token;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool IsTrustedCaller(StackTrace trace, int index)
    {
        // Looks at the frame one beyond index. The result is true only for an 8-byte token whose
        // first byte is 183 and last byte is 137.
        StackFrame frame = trace.GetFrame(index + 1);
        MethodBase method = frame == null ? null : frame.GetMethod();
        Type type = method == null ? null : method.DeclaringType;
        Assembly assembly = type == null ? null : type.Assembly;
        if (assembly != null)
        {
            byte[] token = GetPublicKeyToken(GetAssemblyName(assembly));
            if (token != null && token.Length == 8 && token[0] == 183 && token[7] == 137)
            {
                return true;
            }
        }
        return false;
    }

    private static void Decompress(byte[] source, int offset, byte[] target)
    {
        // bit starts at 128, so the first shift reaches 256 and loads a flag byte at once. After
        // that, each flag byte governs the next eight items, starting from its lowest bit.
        int written = 0;
        int bit = 128;
        int flagByte = 0;
        int length = target.Length;
        while (written < length)
        {
            if ((bit = bit << 1) == 256)
            {
                bit = 1;
                flagByte = source[offset++];
            }
            if ((flagByte & bit) != 0)
            {
                // A set bit means a 2-byte back-reference. The count is the first byte shifted
                // right by 2, plus 3, giving 3 to 66. The distance is the low 10 bits of the
                // big-endian pair. For example, 0x0C 0x05 copies 6 bytes from 5 back, and
                // overlapping copies repeat recent output.
                int count = (source[offset] >> 2) + 3;
                int distance = (source[offset] << 8 | source[offset + 1]) & 1023;
                offset += 2;
                int start = written - distance;
                if (start < 0)
                {
                    // A reference reaching before the start ends decoding, and any remaining
                    // target bytes stay zero.
                    return;
                }
                while ((count = count - 1) >= 0 && written < length)
                {
                    target[written++] = target[start++];
                }
            }
            else
            {
                target[written++] = source[offset++];
            }
        }
    }

    /// <summary>
    /// An open-addressing table with linear probing and a power-of-two size, so key &amp; (length -
    /// 1) picks the home slot. Growing at half full keeps an empty slot available, which both probe
    /// loops need in order to stop.
    /// </summary>
    internal sealed class StringCache
    {
        private CacheEntry[] entries;
        private int count;

        public StringCache()
        {
            entries = new CacheEntry[16];
        }

        public StringCache(int capacity)
        {
            int size = 16;
            // The table is sized to the smallest power of two that is at least twice the capacity,
            // with a minimum of 16. For example, a capacity of 20 gives 64. Overflow falls back to
            // 16.
            capacity <<= 1;
            while (size < capacity && size > 0)
            {
                size <<= 1;
            }
            if (size < 0)
            {
                size = 16;
            }
            entries = new CacheEntry[size];
        }

        public int GetCount()
        {
            return count;
        }

        private void Grow()
        {
            CacheEntry[] oldEntries = entries;
            int oldLength = oldEntries.Length;
            int newLength = oldLength * 2;
            // At the largest size, doubling overflows and the table is left unchanged.
            if (newLength <= 0)
            {
                return;
            }
            CacheEntry[] newEntries = new CacheEntry[newLength];
            int newCount = 0;
            for (int i = 0; i < oldLength; i++)
            {
                string value = oldEntries[i].value;
                if (value == null)
                {
                    continue;
                }
                int key = oldEntries[i].key;
                int slot = key & newLength - 1;
                while (true)
                {
                    if (newEntries[slot].value == null)
                    {
                        newEntries[slot].value = value;
                        newEntries[slot].key = key;
                        newCount++;
                        break;
                    }
                    slot++;
                    if (slot >= newLength)
                    {
                        slot = 0;
                    }
                }
            }
            entries = newEntries;
            count = newCount;
        }

        public string Find(int key)
        {
            CacheEntry[] table = entries;
            int length = table.Length;
            int slot = key & length - 1;
            while (true)
            {
                // An empty slot holds key 0, so looking up 0 can match an empty slot. That returns
                // its null value, the same result as a miss.
                if (table[slot].key == key)
                {
                    return table[slot].value;
                }
                if (table[slot].value == null)
                {
                    return null;
                }
                slot++;
                if (slot >= length)
                {
                    slot = 0;
                }
            }
        }

        public void Insert(int key, string value)
        {
            CacheEntry[] table = entries;
            int length = table.Length;
            int half = length >> 1;
            int slot = key & length - 1;
            while (true)
            {
                int existingKey = table[slot].key;
                bool empty = table[slot].value == null;
                // An existing key gets its value replaced without changing count. A new key fills
                // the first empty slot and may trigger Grow.
                if (existingKey == key | empty)
                {
                    table[slot].value = value;
                    if (empty)
                    {
                        table[slot].key = key;
                        count = count + 1;
                        if (count > half)
                        {
                            Grow();
                        }
                    }
                    return;
                }
                slot++;
                if (slot >= length)
                {
                    slot = 0;
                }
            }
        }

        private struct CacheEntry
        {
            public int key;
            public string value;
        }
    }

    /// <summary>
    /// Reads little-endian integers and byte blocks from the resource stream through a 4-byte
    /// scratch buffer.
    /// </summary>
    private sealed class ResourceReader
    {
        private Stream stream;
        private byte[] buffer;

        public ResourceReader(Stream stream)
        {
            this.stream = stream;
            buffer = new byte[4];
        }

        public Stream GetStream()
        {
            return stream;
        }

        public short ReadInt16()
        {
            Fill(2);
            return (short)(buffer[0] | buffer[1] << 8);
        }

        public int ReadInt32()
        {
            Fill(4);
            return buffer[0] | buffer[1] << 8 | buffer[2] << 16 | buffer[3] << 24;
        }

        private void ThrowEndOfStream()
        {
            throw new EndOfStreamException();
        }

        /// <summary>
        /// Loops until exactly count bytes are in the buffer, and throws EndOfStreamException if
        /// the stream ends first.
        /// </summary>
        private void Fill(int count)
        {
            int offset = 0;
            int read;
            if (count == 1)
            {
                read = stream.ReadByte();
                if (read == -1)
                {
                    ThrowEndOfStream();
                }
                buffer[0] = (byte)read;
                return;
            }
            do
            {
                read = stream.Read(buffer, offset, count - offset);
                if (read == 0)
                {
                    ThrowEndOfStream();
                }
                offset += read;
            } while (offset < count);
        }

        public void Close()
        {
            Stream current = stream;
            // The stream and buffer are cleared, so any further read fails.
            stream = null;
            if (current != null)
            {
                current.Close();
            }
            buffer = null;
        }

        /// <summary>
        /// Unlike Fill, this stops quietly at the end of the stream and returns a shorter array
        /// holding only the bytes that were read.
        /// </summary>
        public byte[] ReadBytes(int count)
        {
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException();
            }
            byte[] result = new byte[count];
            int offset = 0;
            do
            {
                int read = stream.Read(result, offset, count);
                if (read == 0)
                {
                    break;
                }
                offset += read;
                count -= read;
            } while (count > 0);
            if (offset != result.Length)
            {
                byte[] trimmed = new byte[offset];
                Buffer.BlockCopy(result, 0, trimmed, 0, offset);
                result = trimmed;
            }
            return result;
        }
    }
}
