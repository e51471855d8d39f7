/// <summary>
/// Wraps a DeflateCore built with the gzip window size as a forward-only System.IO.Stream. When
/// Write finds the core in its Undefined state, a gzip header built from the comment, file name and
/// modification time goes straight to the inner stream before the data enters the core, so those
/// fields must be set beforehand. Read goes through the core, and the name and comment it reports
/// are copied here after the first call. Dispose closes the core and keeps its checksum for GetCrc,
/// and the static helpers run whole strings or arrays through an in-memory stream.
/// </summary>
public sealed class GzipStream : System.IO.Stream {
    /// <summary>
    /// Modification time for the header; if still null when the header is built it is set to the
    /// current local time, so afterwards it holds the value that was written.
    /// </summary>
    public System.Nullable<System.DateTime> modifiedTime;
    /// <summary>
    /// Byte count of the header this object wrote; Position adds it to the compressed output total
    /// in write mode.
    /// </summary>
    private int headerLength;
    internal DeflateCore deflateCore;
    private bool disposed;
    private bool headerRead;
    private string fileName;
    private string comment;
    private int crc;
    public GzipStream(System.IO.Stream stream, EncodingMode mode) : this(stream, mode, CompressionStrength.Default, false) {
    }
    public GzipStream(System.IO.Stream stream, EncodingMode mode, CompressionStrength level) : this(stream, mode, level, false) {
    }
    public GzipStream(System.IO.Stream stream, EncodingMode mode, bool leaveOpen) : this(stream, mode, CompressionStrength.Default, leaveOpen) {
    }
    public GzipStream(System.IO.Stream stream, EncodingMode mode, CompressionStrength level, bool leaveOpen) {
        deflateCore = new DeflateCore(stream, mode, level, WindowSize.Gzip, leaveOpen);
    }
    internal static readonly System.DateTime unixEpoch = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
    internal static readonly System.Text.Encoding headerEncoding = System.Text.Encoding.GetEncoding(StringTable.Get(-474611893));
    public string GetComment() {
        return comment;
    }
    public void SetComment(string value) {
        if (disposed) {
            throw new System.ObjectDisposedException(StringTable.Get(-474611880));
        }
        comment = value;
    }
    public string GetFileName() {
        return fileName;
    }
    /// <summary>
    /// Null is stored as is and leaves the name out of the header. Read sends names from incoming
    /// data through this same setter, so such a name can also raise the exception below.
    /// </summary>
    public void SetFileName(string value) {
        if (disposed) {
            throw new System.ObjectDisposedException(StringTable.Get(-474611880));
        }
        fileName = value;
        if (fileName == null) {
            return;
        }
        // When the name contains this table entry, every forward slash becomes a backslash before
        // the next two checks.
        if (fileName.IndexOf(StringTable.Get(-474611927)) != -1) {
            fileName = fileName.Replace('/', '\\');
        }
        // A name ending with this entry is rejected outright; one that only contains it is cut by
        // Path.GetFileName to the part after its last directory separator.
        if (fileName.EndsWith(StringTable.Get(-474611935))) {
            throw new System.Exception(StringTable.Get(-474611911));
        }
        if (fileName.IndexOf(StringTable.Get(-474611935)) != -1) {
            fileName = System.IO.Path.GetFileName(fileName);
        }
    }
    public int GetCrc() {
        return crc;
    }
    public CompressionDictionary CompressionLevel {
        get {
            return deflateCore.FlushMode;
        }
        set {
            if (disposed) {
                throw new System.ObjectDisposedException(StringTable.Get(-474611880));
            }
            deflateCore.FlushMode = value;
        }
    }
    public int GetBufferSize() {
        return deflateCore.BufferSize;
    }
    /// <summary>
    /// The size can change only before the core has allocated its output buffer, and must be at
    /// least 1024 bytes; 512, for example, fails with a message formatted from 512 and 1024.
    /// </summary>
    public void SetBufferSize(int size) {
        if (disposed) {
            throw new System.ObjectDisposedException(StringTable.Get(-474611880));
        }
        if (deflateCore.OutputBuffer != null) {
            throw new GameException2(StringTable.Get(-474612007));
        }
        if (size < 1024) {
            throw new GameException2(string.Format(StringTable.Get(-474612042), size, 1024));
        }
        deflateCore.BufferSize = size;
    }
    public long InputSize {
        get {
            return deflateCore.Compressor.TotalIn;
        }
    }
    public long OutputSize {
        get {
            return deflateCore.Compressor.TotalOut;
        }
    }
    public FlushOptions GetStrategy() {
        return deflateCore.PresetDictionary;
    }
    public void SetStrategy(FlushOptions strategy) {
        if (disposed) {
            throw new System.ObjectDisposedException(StringTable.Get(-474611880));
        }
        deflateCore.PresetDictionary = strategy;
    }
    /// <summary>
    /// The body runs once, disposed is set even when disposing is false, and base.Dispose runs in
    /// finally even if closing the core throws.
    /// </summary>
    protected override void Dispose(bool disposing) {
        try {
            if (!disposed) {
                if (disposing && deflateCore != null) {
                    deflateCore.Close();
                    // The checksum is read after Close and kept, so GetCrc still answers once the
                    // core is closed.
                    crc = deflateCore.ReadChecksum();
                }
                disposed = true;
            }
        } finally {
            base.Dispose(disposing);
        }
    }
    public override bool CanRead {
        get {
            if (disposed) {
                throw new System.ObjectDisposedException(StringTable.Get(-474611880));
            }
            return deflateCore.InnerStream.CanRead;
        }
    }
    public override bool CanSeek {
        get {
            return false;
        }
    }
    public override bool CanWrite {
        get {
            if (disposed) {
                throw new System.ObjectDisposedException(StringTable.Get(-474611880));
            }
            return deflateCore.InnerStream.CanWrite;
        }
    }
    public override void Flush() {
        if (disposed) {
            throw new System.ObjectDisposedException(StringTable.Get(-474611880));
        }
        deflateCore.Flush();
    }
    public override long Length {
        get {
            throw new System.NotSupportedException();
        }
    }
    /// <summary>
    /// Write mode gives the compressor's output total plus the header written here, read mode its
    /// input total plus the core's header length, and any other state 0.
    /// </summary>
    public override long Position {
        get {
            if (deflateCore.StreamState == DeflateCore.PositionMode.Writer) {
                return deflateCore.Compressor.TotalOut + headerLength;
            }
            if (deflateCore.StreamState == DeflateCore.PositionMode.Reader) {
                return deflateCore.Compressor.TotalIn + deflateCore.HeaderLength;
            }
            return 0L;
        }
        set {
            throw new System.NotSupportedException();
        }
    }
    public override int Read(byte[] buffer, int offset, int count) {
        if (disposed) {
            throw new System.ObjectDisposedException(StringTable.Get(-474611880));
        }
        int read = deflateCore.Read(buffer, offset, count);
        // Name and comment are copied once, after the core's first Read returns, through the same
        // setters as caller-supplied values.
        if (!headerRead) {
            headerRead = true;
            SetFileName(deflateCore.FileName);
            SetComment(deflateCore.Comment);
        }
        return read;
    }
    public override long Seek(long offset, System.IO.SeekOrigin origin) {
        throw new System.NotSupportedException();
    }
    public override void SetLength(long value) {
        throw new System.NotSupportedException();
    }
    public override void Write(byte[] buffer, int offset, int count) {
        if (disposed) {
            throw new System.ObjectDisposedException(StringTable.Get(-474611880));
        }
        // Undefined state in raw mode writes the header first; Undefined in any other mode makes
        // the write fail with InvalidOperationException.
        if (deflateCore.StreamState == DeflateCore.PositionMode.Undefined) {
            if (deflateCore.IsRawMode()) {
                headerLength = WriteHeader();
            } else {
                throw new System.InvalidOperationException();
            }
        }
        deflateCore.Write(buffer, offset, count);
    }
    /// <summary>
    /// Builds the header in one array: ten fixed bytes, then the file name and comment encoded with
    /// headerEncoding, each followed by a zero byte; it is written to the inner stream and its
    /// length returned.
    /// </summary>
    private int WriteHeader() {
        byte[] commentBytes = (GetComment() == null) ? null : headerEncoding.GetBytes(GetComment());
        byte[] fileNameBytes = (GetFileName() == null) ? null : headerEncoding.GetBytes(GetFileName());
        // Each present string adds its encoded length plus one terminator byte; a 5-byte name and
        // no comment give 10 + 6 = 16.
        var length = 10 + ((GetComment() == null) ? 0 : (commentBytes.Length + 1)) + ((GetFileName() == null) ? 0 : (fileNameBytes.Length + 1));
        var header = new byte[length];
        var pos = 0;
        header[pos++] = 0x1f;
        header[pos++] = 0x8b;
        header[pos++] = 0x08;
        var flags = (byte)0;
        // Flag bits for a present comment (0x10) and file name (0x08); starting from zero, XOR
        // just sets each bit.
        if (GetComment() != null)
            flags ^= 0x10;
        if (GetFileName() != null)
            flags ^= 0x08;
        header[pos++] = flags;
        if (!modifiedTime.HasValue) {
            modifiedTime = System.DateTime.Now;
        }
        // Whole seconds since the Unix epoch, copied as the four bytes BitConverter returns, which
        // follow the machine's byte order.
        var seconds = (int)(modifiedTime.Value - unixEpoch).TotalSeconds;
        System.Array.Copy(System.BitConverter.GetBytes(seconds), 0, header, pos, 4);
        pos += 4;
        header[pos++] = 0;
        header[pos++] = 0xff;
        if (GetFileName() != null) {
            System.Array.Copy(fileNameBytes, 0, header, pos, fileNameBytes.Length);
            pos += fileNameBytes.Length;
            header[pos++] = 0;
        }
        if (GetComment() != null) {
            System.Array.Copy(commentBytes, 0, header, pos, commentBytes.Length);
            pos += commentBytes.Length;
            header[pos++] = 0;
        }
        deflateCore.InnerStream.Write(header, 0, header.Length);
        return header.Length;
    }
    /// <summary>
    /// Compresses at BestCompression through a GzipStream over a MemoryStream and returns that
    /// memory stream's contents; the memory stream is disposed in finally.
    /// </summary>
    public static byte[] Compress(string text) {
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        try {
            System.IO.Stream s = new GzipStream(memoryStream, EncodingMode.Compress, CompressionStrength.BestCompression);
            DeflateCore.WriteString(text, s);
            return memoryStream.ToArray();
        } finally {
            if (memoryStream != null)
                ((System.IDisposable)memoryStream).Dispose();
        }
    }
    public static byte[] Compress(byte[] data) {
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream();
        try {
            System.IO.Stream s = new GzipStream(memoryStream, EncodingMode.Compress, CompressionStrength.BestCompression);
            DeflateCore.WriteBytes(data, s);
            return memoryStream.ToArray();
        } finally {
            if (memoryStream != null)
                ((System.IDisposable)memoryStream).Dispose();
        }
    }
    public static string DecompressToString(byte[] data) {
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(data);
        try {
            System.IO.Stream s = new GzipStream(memoryStream, EncodingMode.Decompress);
            return DeflateCore.ReadAllText(data, s);
        } finally {
            if (memoryStream != null)
                ((System.IDisposable)memoryStream).Dispose();
        }
    }
    public static byte[] Decompress(byte[] data) {
        System.IO.MemoryStream memoryStream = new System.IO.MemoryStream(data);
        try {
            System.IO.Stream s = new GzipStream(memoryStream, EncodingMode.Decompress);
            return DeflateCore.ReadAllBytes(data, s);
        } finally {
            if (memoryStream != null)
                ((System.IDisposable)memoryStream).Dispose();
        }
    }
}
