internal sealed partial class DeflateCore : System.IO.Stream {
    /// <summary>
    /// Created on first need by GetCompressor and set back to null by EndCompressor. Write and Read
    /// use this field directly only after GetCompressor has run.
    /// </summary>
    protected internal ZStream Compressor;

    /// <summary>
    /// Set to CompressionDictionary.None in the constructor and passed to every step run by Write
    /// and Read. Finish, and the last step in Read, pass CompressionDictionary.Finish instead.
    /// </summary>
    protected internal CompressionDictionary FlushMode;

    protected internal WindowSize Format;

    protected internal EncodingMode Mode;

    protected internal CompressionStrength Options;

    /// <summary>
    /// When false, Close also closes InnerStream.
    /// </summary>
    protected internal bool LeaveOpen;

    /// <summary>
    /// One buffer serves both directions. Write uses it to receive the compressor's output before
    /// copying it to InnerStream, and Read uses it to hold raw bytes from InnerStream as compressor
    /// input. GetWorkingBuffer creates it on first use.
    /// </summary>
    protected internal byte[] OutputBuffer;

    /// <summary>
    /// Read only when OutputBuffer is first created, so a change after the first Write or Read has
    /// no effect.
    /// </summary>
    protected internal int BufferSize = 16384;

    protected internal byte[] OneByteBuffer = new byte[1];

    protected internal System.IO.Stream InnerStream;

    /// <summary>
    /// Undefined until the first Write or Read picks Writer or Reader. Calling the other method
    /// afterwards throws.
    /// </summary>
    protected internal DeflateCore.PositionMode StreamState = DeflateCore.PositionMode.Undefined;

    /// <summary>
    /// Given to the compressor only in the non-Decompress branch of GetCompressor.
    /// </summary>
    protected internal FlushOptions PresetDictionary;

    /// <summary>
    /// Exists only for the Gzip format. Write feeds it the bytes passed in and Read feeds it the
    /// bytes it hands back, so it always covers the uncompressed side.
    /// </summary>
    private Crc32Calculator crc;

    protected internal string FileName;

    protected internal string Comment;

    /// <summary>
    /// Filled from the gzip header's four-byte time field, read as seconds after
    /// GzipStream.unixEpoch.
    /// </summary>
    protected internal System.DateTime ModifiedTime;

    /// <summary>
    /// Set by the first Read from the count ReadGzipHeader returns; 0 there means the inner stream
    /// was empty.
    /// </summary>
    protected internal int HeaderLength;

    /// <summary>
    /// Becomes true once InnerStream.Read returns 0 during Read, and it is never reset.
    /// </summary>
    private bool endOfInput;

    public DeflateCore(System.IO.Stream stream, EncodingMode mode, CompressionStrength level, WindowSize format, bool leaveOpen) {
        FlushMode = CompressionDictionary.None;
        InnerStream = stream;
        LeaveOpen = leaveOpen;
        Mode = mode;
        Format = format;
        Options = level;
        if (format == WindowSize.Gzip) {
            crc = new Crc32Calculator();
        }
    }

    /// <summary>
    /// Returns 0 for formats without a crc, so 0 can mean either no checksum or a checksum that
    /// happens to be 0.
    /// </summary>
    internal int ReadChecksum() {
        if (crc == null) {
            return 0;
        }
        return crc.GetHashValue();
    }

    /// <summary>
    /// True only when Mode is EncodingMode.Compress. That choice selects InflateBuffer and
    /// EndInflate over their Deflate counterparts and decides which gzip branch Finish takes.
    /// </summary>
    protected internal bool IsRawMode() {
        return Mode == EncodingMode.Compress;
    }

    /// <summary>
    /// Builds the compressor once. A zlib header is requested only for the Zlib format, so Gzip
    /// runs without one, and this class reads the gzip header and writes or checks the trailer
    /// itself. Mode Decompress calls StartDeflate; any other mode sets the preset dictionary and
    /// calls StartInflate with the strength in Options.
    /// </summary>
    private ZStream GetCompressor() {
        if (Compressor == null) {
            bool wantZlibHeader = Format == WindowSize.Zlib;
            Compressor = new ZStream();
            if (Mode == EncodingMode.Decompress) {
                Compressor.StartDeflate(wantZlibHeader);
            } else {
                Compressor.Dictionary = PresetDictionary;
                Compressor.StartInflate(Options, wantZlibHeader);
            }
        }
        return Compressor;
    }

    private byte[] GetWorkingBuffer() {
        if (OutputBuffer == null) {
            OutputBuffer = new byte[BufferSize];
        }
        return OutputBuffer;
    }

    public override void Write(byte[] buffer, int offset, int count) {
        if (crc != null) {
            crc.AppendBuffer(buffer, offset, count);
        }
        // The first Write fixes the direction; a Write after any Read throws.
        if (StreamState == DeflateCore.PositionMode.Undefined) {
            StreamState = DeflateCore.PositionMode.Writer;
        } else if (StreamState != DeflateCore.PositionMode.Writer) {
            throw new GameException2(StringTable.GetString(-474619219));
        }
        // Zero bytes still fix the direction and pass through the crc, but run no compressor step.
        if (count == 0) {
            return;
        }
        GetCompressor().InputBuffer = buffer;
        Compressor.NextInputIndex = offset;
        Compressor.AvailableInput = count;
        bool done = false;
        // Each pass gives the compressor the whole working buffer as output room, runs one step
        // and writes whatever it produced, which is the buffer length minus the room left.
        // Example: a 16384-byte buffer with 1000 bytes still free means 15384 bytes are written.
        do {
            Compressor.OutputBuffer = GetWorkingBuffer();
            Compressor.NextOutputIndex = 0;
            Compressor.AvailableOutput = OutputBuffer.Length;
            int result;
            if (IsRawMode()) {
                result = Compressor.InflateBuffer(FlushMode);
            } else {
                result = Compressor.DeflateBuffer(FlushMode);
            }
            // Only results 0 and 1 are accepted; any other result throws with the compressor's
            // message appended.
            if (result != 0 && result != 1) {
                string operation;
                if (IsRawMode()) {
                    operation = StringTable.GetString(-474619261);
                } else {
                    operation = StringTable.GetString(-474619240);
                }
                throw new GameException2(operation + StringTable.GetString(-474619247) + Compressor.Message);
            }
            InnerStream.Write(OutputBuffer, 0, OutputBuffer.Length - Compressor.AvailableOutput);
            // Stops once all input is taken and the last pass did not fill the buffer. A
            // completely full buffer may mean more output is pending, so another pass runs.
            done = Compressor.AvailableInput == 0 && Compressor.AvailableOutput != 0;
            if (Format == WindowSize.Gzip && !IsRawMode()) {
                done = Compressor.AvailableInput == 8 && Compressor.AvailableOutput != 0;
            }
        } while (!done);
    }

    /// <summary>
    /// Returns at once if no compressor was ever made. For a writer it drains the compressor with
    /// CompressionDictionary.Finish and, for Gzip, then appends the trailer. For a Gzip reader it
    /// checks the trailer against what was read.
    /// </summary>
    private void Finish() {
        if (Compressor == null) {
            return;
        }
        if (StreamState == DeflateCore.PositionMode.Writer) {
            bool done = false;
            do {
                Compressor.OutputBuffer = GetWorkingBuffer();
                Compressor.NextOutputIndex = 0;
                Compressor.AvailableOutput = OutputBuffer.Length;
                int result;
                if (IsRawMode()) {
                    result = Compressor.InflateBuffer(CompressionDictionary.Finish);
                } else {
                    result = Compressor.DeflateBuffer(CompressionDictionary.Finish);
                }
                // On failure, the message carries the result code when the compressor gives no
                // message text, and the text otherwise.
                if (result != 1 && result != 0) {
                    string operation;
                    if (IsRawMode()) {
                        operation = StringTable.GetString(-474619261);
                    } else {
                        operation = StringTable.GetString(-474619240);
                    }
                    string message = operation + StringTable.GetString(-474619039);
                    if (Compressor.Message == null) {
                        throw new GameException2(string.Format(StringTable.GetString(-474619021), message, result));
                    }
                    throw new GameException2(message + StringTable.GetString(-474619067) + Compressor.Message);
                }
                // A pass that produced nothing writes nothing.
                if (OutputBuffer.Length - Compressor.AvailableOutput > 0) {
                    InnerStream.Write(OutputBuffer, 0, OutputBuffer.Length - Compressor.AvailableOutput);
                }
                done = Compressor.AvailableInput == 0 && Compressor.AvailableOutput != 0;
                if (Format == WindowSize.Gzip && !IsRawMode()) {
                    done = Compressor.AvailableInput == 8 && Compressor.AvailableOutput != 0;
                }
            } while (!done);
            // This Flush only flushes InnerStream; the trailer is written after it.
            Flush();
            if (Format == WindowSize.Gzip) {
                if (IsRawMode()) {
                    // The gzip trailer is the crc followed by the length, four bytes each from
                    // BitConverter. The length is the total number of bytes fed to the crc, kept
                    // to its low 32 bits. Example: 5,000,000,000 bytes become 705,032,704.
                    int checksum = crc.GetHashValue();
                    InnerStream.Write(System.BitConverter.GetBytes(checksum), 0, 4);
                    int length = (int)(crc.GetBytesProcessed() & 4294967295L);
                    InnerStream.Write(System.BitConverter.GetBytes(length), 0, 4);
                } else {
                    throw new GameException2(StringTable.GetString(-474619054));
                }
            }
        } else if (StreamState == DeflateCore.PositionMode.Reader && Format == WindowSize.Gzip) {
            if (!IsRawMode()) {
                // No output means there is nothing to verify, so the trailer is not read.
                if (Compressor.TotalOut == 0L) {
                    return;
                }
                byte[] trailer = new byte[8];
                // The eight trailer bytes may sit partly in the input already buffered. Those
                // bytes are copied first and the rest are read from InnerStream: with 3 buffered,
                // 5 more are read, and getting fewer than 5 throws with the number of bytes
                // actually received.
                if (Compressor.AvailableInput < 8) {
                    System.Array.Copy(Compressor.InputBuffer, Compressor.NextInputIndex, trailer, 0, Compressor.AvailableInput);
                    int missing = 8 - Compressor.AvailableInput;
                    int read = InnerStream.Read(trailer, Compressor.AvailableInput, missing);
                    if (missing != read) {
                        throw new GameException2(string.Format(StringTable.GetString(-474619135), Compressor.AvailableInput + read));
                    }
                } else {
                    System.Array.Copy(Compressor.InputBuffer, Compressor.NextInputIndex, trailer, 0, trailer.Length);
                }
                int expectedCrc = System.BitConverter.ToInt32(trailer, 0);
                int actualCrc = crc.GetHashValue();
                int expectedLength = System.BitConverter.ToInt32(trailer, 4);
                // The trailer is compared with the crc of the bytes Read handed back and with the
                // compressor's total output, low 32 bits. Either mismatch throws with both values.
                int actualLength = (int)(Compressor.TotalOut & 4294967295L);
                if (actualCrc != expectedCrc) {
                    throw new GameException2(string.Format(StringTable.GetString(-474618918), actualCrc, expectedCrc));
                }
                if (actualLength != expectedLength) {
                    throw new GameException2(string.Format(StringTable.GetString(-474618978), actualLength, expectedLength));
                }
            } else {
                throw new GameException2(StringTable.GetString(-474618789));
            }
        }
    }

    /// <summary>
    /// Ends the compressor with EndInflate or EndDeflate, matching IsRawMode, and drops the
    /// reference.
    /// </summary>
    private void EndCompressor() {
        if (GetCompressor() == null) {
            return;
        }
        if (IsRawMode()) {
            Compressor.EndInflate();
        } else {
            Compressor.EndDeflate();
        }
        Compressor = null;
    }

    /// <summary>
    /// A null InnerStream marks a stream that is already closed, so further Close calls return at
    /// once. The finally block ends the compressor, closes InnerStream unless LeaveOpen is set, and
    /// nulls it even when Finish throws, for example on a crc mismatch.
    /// </summary>
    public override void Close() {
        if (InnerStream == null) {
            return;
        }
        try {
            Finish();
        } finally {
            EndCompressor();
            if (!LeaveOpen) {
                InnerStream.Close();
            }
            InnerStream = null;
        }
    }

    /// <summary>
    /// Flushes only InnerStream. Data still held inside the compressor is pushed out only by Close,
    /// through Finish.
    /// </summary>
    public override void Flush() {
        InnerStream.Flush();
    }

    /// <summary>
    /// Seeking and Position are not supported, even when InnerStream can seek.
    /// </summary>
    public override long Seek(long offset, System.IO.SeekOrigin origin) {
        throw new System.NotSupportedException();
    }

    public override void SetLength(long value) {
        InnerStream.SetLength(value);
    }

    /// <summary>
    /// Reads one byte at a time up to a zero byte, which is not included in the result. End of
    /// stream before that zero throws. The bytes are decoded with GzipStream.headerEncoding.
    /// </summary>
    private string ReadZeroTerminatedString() {
        System.Collections.Generic.List<byte> bytes = new System.Collections.Generic.List<byte>();
        bool done = false;
        do {
            int read = InnerStream.Read(OneByteBuffer, 0, 1);
            if (read != 1) {
                throw new GameException2(StringTable.GetString(-474618872));
            }
            if (OneByteBuffer[0] == 0) {
                done = true;
            } else {
                bytes.Add(OneByteBuffer[0]);
            }
        } while (!done);
        byte[] data = bytes.ToArray();
        return GzipStream.headerEncoding.GetString(data, 0, data.Length);
    }

    /// <summary>
    /// Returns 0 only when the stream holds no bytes at all, which Read treats as an empty result.
    /// Otherwise it needs the full ten-byte fixed header, starting with the gzip magic bytes 31 and
    /// 139 and method 8, and it throws on fewer bytes or other values.
    /// </summary>
    private int ReadGzipHeader() {
        byte[] header;
        int read;
        int totalRead = 0;
        header = new byte[10];
        read = InnerStream.Read(header, 0, header.Length);
        if (read == 0) {
            return 0;
        }
        if (read != 10) {
            throw new GameException2(StringTable.GetString(-474618650));
        }
        if (header[0] != 31 || header[1] != 139 || header[2] != 8) {
            throw new GameException2(StringTable.GetString(-474618687));
        }
        short extraLength;
        byte[] extra;
        // Bytes 4 to 7 hold the modification time in seconds.
        int timestamp = System.BitConverter.ToInt32(header, 4);
        ModifiedTime = GzipStream.unixEpoch.AddSeconds(timestamp);
        totalRead += read;
        // Flag byte header[3] has bit 4 for the extra field, 8 for the file name, 16 for the
        // comment and 2 for the header crc. The two-byte read below overwrites only header[0] and
        // header[1], so the flag byte stays valid for the later tests.
        if ((header[3] & 4) == 4) {
            read = InnerStream.Read(header, 0, 2);
            totalRead += read;
            // Little-endian length: bytes 16 and 1 give 16 + 256 = 272.
            extraLength = (short)(header[0] + header[1] * 256);
            extra = new byte[extraLength];
            read = InnerStream.Read(extra, 0, extra.Length);
            if (read != extraLength) {
                throw new GameException2(StringTable.GetString(-474618712));
            }
            totalRead += read;
        }
        if ((header[3] & 8) == 8) {
            FileName = ReadZeroTerminatedString();
        }
        if ((header[3] & 16) == 16) {
            Comment = ReadZeroTerminatedString();
        }
        // The two header crc bytes are read and discarded, not checked.
        if ((header[3] & 2) == 2) {
            InnerStream.Read(header, 0, 2);
        }
        return totalRead;
    }

    /// <summary>
    /// The first call fixes Reader mode, requires a readable InnerStream, clears the compressor's
    /// input count and, for Gzip, consumes the header. An empty gzip stream returns 0.
    /// </summary>
    public override int Read(byte[] buffer, int offset, int count) {
        if (StreamState == DeflateCore.PositionMode.Undefined) {
            if (!InnerStream.CanRead) {
                throw new GameException2(StringTable.GetString(-474618722));
            }
            StreamState = DeflateCore.PositionMode.Reader;
            GetCompressor().AvailableInput = 0;
            if (Format == WindowSize.Gzip) {
                HeaderLength = ReadGzipHeader();
                if (HeaderLength == 0) {
                    return 0;
                }
            }
        }
        // A Read after any Write throws.
        if (StreamState != DeflateCore.PositionMode.Reader) {
            throw new GameException2(StringTable.GetString(-474618500));
        }
        if (count == 0) {
            return 0;
        }
        // Once input has ended, raw mode returns 0 at once without running a compressor step.
        if (endOfInput && IsRawMode()) {
            return 0;
        }
        // The buffer must hold offset + count bytes. A null buffer, a negative count or an offset
        // below the lower bound also throws.
        if (buffer == null) {
            throw new System.ArgumentNullException(StringTable.GetString(-474618531));
        }
        if (count < 0) {
            throw new System.ArgumentOutOfRangeException(StringTable.GetString(-474618584));
        }
        if (offset < buffer.GetLowerBound(0)) {
            throw new System.ArgumentOutOfRangeException(StringTable.GetString(-474618585));
        }
        if (offset + count > buffer.GetLength(0)) {
            throw new System.ArgumentOutOfRangeException(StringTable.GetString(-474618574));
        }
        int result = 0;
        // The caller's buffer is the output window. The working buffer is the input, refilled from
        // InnerStream whenever the compressor has used it all.
        Compressor.OutputBuffer = buffer;
        Compressor.NextOutputIndex = offset;
        Compressor.AvailableOutput = count;
        Compressor.InputBuffer = GetWorkingBuffer();
        do {
            if (Compressor.AvailableInput == 0 && !endOfInput) {
                Compressor.NextInputIndex = 0;
                Compressor.AvailableInput = InnerStream.Read(OutputBuffer, 0, OutputBuffer.Length);
                if (Compressor.AvailableInput == 0) {
                    endOfInput = true;
                }
            }
            if (IsRawMode()) {
                result = Compressor.InflateBuffer(FlushMode);
            } else {
                result = Compressor.DeflateBuffer(FlushMode);
            }
            if (endOfInput && result == -5) {
                return 0;
            }
            if (result != 0 && result != 1) {
                string format = StringTable.GetString(-474618615);
                string operation;
                if (IsRawMode()) {
                    operation = StringTable.GetString(-474619261);
                } else {
                    operation = StringTable.GetString(-474619240);
                }
                throw new GameException2(string.Format(format, operation, result, Compressor.Message));
            }
            // Leaves early when this call has produced nothing and either input has ended or the
            // step returned 1.
            if ((endOfInput || result == 1) && Compressor.AvailableOutput == count) {
                break;
            }
        } while (Compressor.AvailableOutput > 0 && (!endOfInput && result == 0));
        if (Compressor.AvailableOutput > 0) {
            // In raw mode, when input has ended and room is still left, one more step runs with
            // CompressionDictionary.Finish to flush what the compressor holds.
            if (endOfInput && IsRawMode()) {
                result = Compressor.InflateBuffer(CompressionDictionary.Finish);
                if (result != 0 && result != 1) {
                    throw new GameException2(string.Format(StringTable.GetString(-474618388), result, Compressor.Message));
                }
            }
        }
        // The returned count is the room used. Asked for 4096 bytes with 96 left, it returns 4000,
        // and those 4000 bytes go into the crc.
        result = count - Compressor.AvailableOutput;
        if (crc != null) {
            crc.AppendBuffer(buffer, offset, result);
        }
        return result;
    }

    public override bool CanRead {
        get {
            return InnerStream.CanRead;
        }
    }

    public override bool CanSeek {
        get {
            return InnerStream.CanSeek;
        }
    }

    public override bool CanWrite {
        get {
            return InnerStream.CanWrite;
        }
    }

    public override long Length {
        get {
            return InnerStream.Length;
        }
    }

    public override long Position {
        get {
            throw new System.NotSupportedException();
        }

        set {
            throw new System.NotSupportedException();
        }
    }

    /// <summary>
    /// The using block disposes the given stream after writing, so the caller hands over ownership.
    /// For a DeflateCore, that Close runs Finish and may close its inner stream.
    /// </summary>
    public static void WriteString(string text, System.IO.Stream stream) {
        byte[] data = System.Text.Encoding.UTF8.GetBytes(text);
        using (stream) {
            stream.Write(data, 0, data.Length);
        }
    }

    public static void WriteBytes(byte[] data, System.IO.Stream stream) {
        using (stream) {
            stream.Write(data, 0, data.Length);
        }
    }

    /// <summary>
    /// Reads the stream to its end in 1024-byte chunks held in memory, disposes the stream, then
    /// decodes the bytes as UTF-8.
    /// </summary>
    public static string ReadAllText(byte[] data, System.IO.Stream stream) {
        byte[] chunk = new byte[1024];
        System.Text.Encoding encoding = System.Text.Encoding.UTF8;
        System.IO.MemoryStream output = new System.IO.MemoryStream();
        try {
            using (stream) {
                int read;
                while ((read = stream.Read(chunk, 0, chunk.Length)) != 0) {
                    output.Write(chunk, 0, read);
                }
            }
            output.Seek(0L, System.IO.SeekOrigin.Begin);
            System.IO.StreamReader reader = new System.IO.StreamReader(output, encoding);
            return reader.ReadToEnd();
        } finally {
            output.Dispose();
        }
    }

    /// <summary>
    /// Same read loop as ReadAllText, returning the raw bytes.
    /// </summary>
    public static byte[] ReadAllBytes(byte[] data, System.IO.Stream stream) {
        byte[] chunk = new byte[1024];
        System.IO.MemoryStream output = new System.IO.MemoryStream();
        try {
            using (stream) {
                int read;
                while ((read = stream.Read(chunk, 0, chunk.Length)) != 0) {
                    output.Write(chunk, 0, read);
                }
            }
            return output.ToArray();
        } finally {
            output.Dispose();
        }
    }
    /// <summary>
    /// Which way the stream has gone, fixed by the first Read or Write.
    /// </summary>
    internal enum PositionMode {
        Writer,
        Reader,
        Undefined
    }
}
