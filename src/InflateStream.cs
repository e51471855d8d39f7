/// <summary>
/// Decodes a zlib-framed compressed stream as a resumable state machine over the input fields of a
/// shared ZStream. Each Inflate call consumes bytes until input runs out, the stream ends or a
/// dictionary is needed. The mode field records where to resume. When IsNoHeader returns true, the
/// two header bytes, an optional preset-dictionary checksum and the four-byte Adler-32 trailer are
/// handled here. Otherwise decoding goes straight to blocks. Block data is delegated to an
/// Inflater. Initialize must run before Reset, Inflate, SetDictionary or Sync, since all of them
/// use stream or blockState.
/// </summary>
internal sealed class InflateStream {
    private enum InflateMode {
        Method,
        Flag,
        Dict4,
        Dict3,
        Dict2,
        Dict1,
        NeedDictionary,
        Blocks,
        Check4,
        Check3,
        Check2,
        Check1,
        Done,
        Error
    }

    /// <summary>
    /// The four bytes Sync searches for in the input; an empty stored block ends with this pattern.
    /// </summary>
    private static readonly byte[] syncMarker = new byte[]{0, 0, 255, 255};
    private InflateMode mode;
    internal ZStream stream;
    /// <summary>
    /// Holds the first header byte so the Flag state can test the two-byte check value.
    /// </summary>
    internal int lastByte;
    /// <summary>
    /// The checksum returned by blockState.Reset when the blocks finish; the trailer must equal it.
    /// </summary>
    internal uint expectedChecksum;
    /// <summary>
    /// Collects a four-byte big-endian value read one byte per state, both for the dictionary
    /// checksum and for the trailer.
    /// </summary>
    internal uint adler32;
    /// <summary>
    /// Set to 5 or 0 on errors. Sync uses it to store how many marker bytes matched so far, so a
    /// partial match carries over to the next call.
    /// </summary>
    internal int needBits;
    internal int windowBits;
    internal Inflater blockState;
    private bool noHeader = true;

    public InflateStream() {
    }

    public InflateStream(bool noHeader) {
        this.noHeader = noHeader;
    }

    internal bool IsNoHeader() {
        return noHeader;
    }

    internal void SetNoHeader(bool value) {
        noHeader = value;
    }

    /// <summary>
    /// The start mode depends on the header flag: Method parses the header, Blocks skips it. Needs
    /// Initialize first, because blockState must exist.
    /// </summary>
    internal int Reset() {
        stream.TotalIn = stream.TotalOut = 0L;
        stream.Message = null;
        if (IsNoHeader()) {
            mode = InflateMode.Method;
        }
        else {
            mode = InflateMode.Blocks;
        }
        blockState.Reset();
        return 0;
    }

    /// <summary>
    /// Releases the Inflater and drops it; Initialize has to run again before further decoding.
    /// </summary>
    internal int End() {
        if (blockState != null) {
            blockState.Release();
        }
        blockState = null;
        return 0;
    }

    internal int Initialize(ZStream z, int bits) {
        stream = z;
        stream.Message = null;
        blockState = null;
        // Window sizes outside 2^8 to 2^15 are rejected: the state is released and an exception is
        // thrown.
        if (bits < 8 || bits > 15) {
            End();
            throw new GameException2(StringTable.igx(-474619561));
        }
        else {
            windowBits = bits;
            // The Inflater is given this instance only in header mode, otherwise null.
            InflateStream checksumOwner;
            if (IsNoHeader()) {
                checksumOwner = this;
            }
            else {
                checksumOwner = null;
            }
            // The window is 1 << bits bytes, so 15 bits gives 32768.
            blockState = new Inflater(z, checksumOwner, 1 << bits);
            Reset();
            return 0;
        }
    }

    internal int Inflate(CompressionDictionary flush) {
        if (stream.InputBuffer == null) {
            throw new GameException2(StringTable.igx(-474619586));
        }
        // The result starts at -5, the buffer-error code. It becomes 0 as soon as a byte is
        // consumed, so running dry without progress reports -5 and running dry after progress
        // reports 0.
        int result = -5;
        while (true) {
            switch (mode) {
            case InflateMode.Method:
                if (stream.AvailableInput == 0) {
                    return result;
                }
                result = 0;
                stream.AvailableInput--;
                stream.TotalIn++;
                lastByte = stream.InputBuffer[stream.NextInputIndex++];
                // The low four bits must be 8 (deflate). The high four bits plus 8 give the
                // stream's window size, which may not exceed windowBits. For example 0x78 means
                // method 8 and 7 + 8 = 15 bits.
                if ((lastByte & 15) != 8) {
                    mode = InflateMode.Error;
                    stream.Message = string.Format(StringTable.igx(-474619622), lastByte);
                    needBits = 5;
                }
                else if ((lastByte >> 4) + 8 > windowBits) {
                    mode = InflateMode.Error;
                    stream.Message = string.Format(StringTable.igx(-474619402), (lastByte >> 4) + 8);
                    needBits = 5;
                }
                else {
                    mode = InflateMode.Flag;
                }
                // After an error mode is set, the loop goes round again and the Error case throws
                // with the message.
                break;
            case InflateMode.Flag:
                if (stream.AvailableInput == 0) {
                    return result;
                }
                result = 0;
                stream.AvailableInput--;
                stream.TotalIn++;
                int flag = stream.InputBuffer[stream.NextInputIndex++] & 255;
                // The two header bytes read as a 16-bit number must be a multiple of 31: 0x78 0x9C
                // gives 30876 = 31 × 996.
                if (((lastByte << 8) + flag) % 31 != 0) {
                    mode = InflateMode.Error;
                    stream.Message = StringTable.igx(-474619434);
                    needBits = 5;
                }
                else if ((flag & 32) == 0) {
                    mode = InflateMode.Blocks;
                }
                else {
                    mode = InflateMode.Dict4;
                }
                break;
            case InflateMode.Dict4:
                if (stream.AvailableInput == 0) {
                    return result;
                }
                result = 0;
                stream.AvailableInput--;
                stream.TotalIn++;
                // The most significant byte comes first; each later state adds the next lower
                // byte.
                adler32 = (uint)(stream.InputBuffer[stream.NextInputIndex++] << 24 & 4278190080L);
                mode = InflateMode.Dict3;
                break;
            case InflateMode.Dict3:
                if (stream.AvailableInput == 0) {
                    return result;
                }
                result = 0;
                stream.AvailableInput--;
                stream.TotalIn++;
                adler32 += ((uint)stream.InputBuffer[stream.NextInputIndex++] << 16) & 16711680u;
                mode = InflateMode.Dict2;
                break;
            case InflateMode.Dict2:
                if (stream.AvailableInput == 0) {
                    return result;
                }
                result = 0;
                stream.AvailableInput--;
                stream.TotalIn++;
                adler32 += ((uint)stream.InputBuffer[stream.NextInputIndex++] << 8) & 65280u;
                mode = InflateMode.Dict1;
                break;
            case InflateMode.Dict1:
                if (stream.AvailableInput == 0) {
                    return result;
                }
                result = 0;
                stream.AvailableInput--;
                stream.TotalIn++;
                adler32 += stream.InputBuffer[stream.NextInputIndex++] & 255u;
                // The expected dictionary checksum is published in stream.Checksum, and 2 tells
                // the caller to supply it through SetDictionary.
                stream.Checksum = adler32;
                mode = InflateMode.NeedDictionary;
                return 2;
            case InflateMode.NeedDictionary:
                // Calling Inflate again without SetDictionary ends here with -2, and the stream is
                // left in Error.
                mode = InflateMode.Error;
                stream.Message = StringTable.igx(-474612585);
                needBits = 0;
                return -2;
            case InflateMode.Blocks:
                result = blockState.Inflate(result);
                // A data error from the blocks does not return; it goes to Error and throws on the
                // next pass.
                if (result == -3) {
                    mode = InflateMode.Error;
                    needBits = 0;
                    break;
                }
                if (result != 1) {
                    return result;
                }
                result = 0;
                // A result of 1 means the blocks are complete. Reset's return value becomes the
                // checksum the trailer must match.
                expectedChecksum = blockState.Reset();
                // Without header handling there is no trailer, so the stream is finished here.
                if (!IsNoHeader()) {
                    mode = InflateMode.Done;
                    return 1;
                }
                mode = InflateMode.Check4;
                break;
            case InflateMode.Check4:
                if (stream.AvailableInput == 0) {
                    return result;
                }
                result = 0;
                stream.AvailableInput--;
                stream.TotalIn++;
                adler32 = (uint)(stream.InputBuffer[stream.NextInputIndex++] << 24 & 4278190080L);
                mode = InflateMode.Check3;
                break;
            case InflateMode.Check3:
                if (stream.AvailableInput == 0) {
                    return result;
                }
                result = 0;
                stream.AvailableInput--;
                stream.TotalIn++;
                adler32 += ((uint)stream.InputBuffer[stream.NextInputIndex++] << 16) & 16711680u;
                mode = InflateMode.Check2;
                break;
            case InflateMode.Check2:
                if (stream.AvailableInput == 0) {
                    return result;
                }
                result = 0;
                stream.AvailableInput--;
                stream.TotalIn++;
                adler32 += ((uint)stream.InputBuffer[stream.NextInputIndex++] << 8) & 65280u;
                mode = InflateMode.Check1;
                break;
            case InflateMode.Check1:
                if (stream.AvailableInput == 0) {
                    return result;
                }
                result = 0;
                stream.AvailableInput--;
                stream.TotalIn++;
                adler32 += stream.InputBuffer[stream.NextInputIndex++] & 255u;
                // A trailer that differs from the computed checksum makes the next pass throw.
                if (expectedChecksum != adler32) {
                    mode = InflateMode.Error;
                    stream.Message = StringTable.igx(-474619469);
                    needBits = 5;
                }
                else {
                    mode = InflateMode.Done;
                    return 1;
                }
                break;
            // Once finished, further calls keep returning 1 without reading input.
            case InflateMode.Done:
                return 1;
            case InflateMode.Error:
                throw new GameException2(string.Format(StringTable.igx(-474619490), stream.Message));
            default:
                // Any other mode value is treated as an internal error and thrown.
                throw new GameException2(StringTable.igx(-474612336));
            }
        }
    }

    /// <summary>
    /// Valid only right after Inflate returned 2. Any other mode throws.
    /// </summary>
    internal int SetDictionary(byte[] dictionary) {
        int start = 0;
        int length = dictionary.Length;
        if (mode != InflateMode.NeedDictionary) {
            throw new GameException2(StringTable.igx(-474612336));
        }
        else if (Adler32.Update(1u, dictionary, 0, dictionary.Length) != stream.Checksum) {
            return -3;
        }
        else {
            stream.Checksum = Adler32.Update(0u, null, 0, 0);
            // Only the last windowSize − 1 bytes fit: with 15 bits and a 40000-byte dictionary,
            // length becomes 32767 and start becomes 7233.
            if (length >= 1 << windowBits) {
                length = (1 << windowBits) - 1;
                start = dictionary.Length - length;
            }
            blockState.SetInput(dictionary, start, length);
            mode = InflateMode.Blocks;
            return 0;
        }
    }

    /// <summary>
    /// Skips input until the 00 00 FF FF marker and resumes block decoding after it. Returns -5 for
    /// no input, -3 if the marker is not yet complete, and 0 once it is found.
    /// </summary>
    internal int Sync() {
        // Entering Sync from a good state starts a new search with no bytes matched; an ongoing
        // search in Error keeps its count.
        if (mode != InflateMode.Error) {
            mode = InflateMode.Error;
            needBits = 0;
        }
        int available = stream.AvailableInput;
        if (available == 0) {
            return -5;
        }
        else {
            int index = stream.NextInputIndex;
            int matched = needBits;
            while (available != 0 && matched < 4) {
                if (stream.InputBuffer[index] == syncMarker[matched]) {
                    matched++;
                }
                else if (stream.InputBuffer[index] != 0) {
                    matched = 0;
                }
                else {
                    // A zero byte where FF was expected can still be part of a new marker: after 2
                    // matches it stays at 2, and after 3 matches it drops to 1.
                    matched = 4 - matched;
                }
                index++;
                available--;
            }
            // The skipped bytes count as consumed input, even when the marker is not found.
            stream.TotalIn += (long)(index - stream.NextInputIndex);
            stream.NextInputIndex = index;
            stream.AvailableInput = available;
            needBits = matched;
            if (matched != 4) {
                return -3;
            }
            else {
                // Reset clears the totals, so they are saved and put back; the mode is then forced
                // to Blocks, skipping any header.
                long totalIn = stream.TotalIn;
                long totalOut = stream.TotalOut;
                Reset();
                stream.TotalIn = totalIn;
                stream.TotalOut = totalOut;
                mode = InflateMode.Blocks;
                return 0;
            }
        }
    }

    /// <summary>
    /// The z argument is not read; the result comes from the Inflater alone.
    /// </summary>
    internal int Flush(ZStream z) {
        return blockState.IsFinished();
    }
}
