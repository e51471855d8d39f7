/*
 * Decodes deflate blocks as a resumable state machine: each Inflate call copies its persistent
 * fields into locals, works through block headers, stored data, dynamic code-length tables and
 * Huffman-coded data until input, window space or the data runs out, then saves the locals back
 * and returns through Flush. Decoded bytes collect in a circular window between readIndex and
 * writeIndex, and Flush moves them to the ZStream's output buffer, updating an Adler-32 checksum
 * when checker is non-null. Huffman-coded blocks are delegated to InflateCodeDecoder, with tables
 * built by HuffmanTreeBuilder into the shared huffmanTable array. Reset or Release must be used to
 * start over, since Done and Bad are terminal modes.
 */
using amc = StringTable;
sealed partial class Inflater
{
    /// <summary>
    /// huffmanTable holds entries of three ints each, so 4320 ints give 1440 table entries. w sets
    /// the window size and any non-null s turns on checksum tracking; Reset then puts the decoder
    /// at a block header.
    /// </summary>
    internal Inflater(ZStream z, object s, int w)
    {
        stream = z;
        huffmanTable = new int[4320];
        window = new byte[w];
        windowSize = w;
        checker = s;
        mode = InflateState.Type;
        Reset();
    }

    /// <summary>
    /// The permuted order in which deflate sends the code-length code lengths; BitTree stores each
    /// 3-bit value at the slot given here.
    /// </summary>
    internal static readonly int[] codeLengthOrder = new int[] {16, 17, 18,
                                                   0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2,
                                                   14, 1, 15};

    /// <summary>
    /// Returns the checksum as it stood before the reset, then rewinds all state and restarts the
    /// running checksum from Adler32's initial value when tracking is on.
    /// </summary>
    internal uint Reset()
    {
        uint result = checksum;
        mode = InflateState.Type;
        bitCount = 0;
        bitBuffer = 0;
        readIndex = writeIndex = 0;
        if (checker != null)
            stream.Checksum = checksum = Adler32.Update(0, null, 0, 0);
        return result;
    }

    /// <summary>
    /// r is the status to report if no progress is made; it becomes 0 once any input is consumed.
    /// Returns 1 when the last block has been fully flushed, -3 on malformed data, -2 on an unknown
    /// mode, otherwise whatever Flush leaves of r.
    /// </summary>
    internal int Inflate(int r)
    {
        int t;
        int p;
        int q;
        // copy current state to local variables
        int z = stream.NextInputIndex;
        int w = stream.AvailableInput;
        q = bitBuffer;
        p = bitCount;
        int k = writeIndex;

        int m;
        // Free space runs to the window end when the writer is ahead, or stops one byte short of
        // the reader when behind. Example with windowSize 32768: k=100, readIndex=50 gives 32668;
        // k=50, readIndex=100 gives 49, so a full window never looks the same as an empty one.
        m = k < readIndex ? readIndex - k - 1 : windowSize - k;

        // process input based on current state
        while (true)
        {
            switch (mode)
            {
                case InflateState.Type:

                    // Needs 3 header bits. Each pass appends one input byte above the p bits
                    // already held, so bits are read least significant first. With no input left,
                    // the locals are saved and the call returns via Flush.
                    while (p < (3))
                    {
                        if (w != 0)
                        {
                            r = 0;
                        }
                        else
                        {
                            bitBuffer = q;
                            bitCount = p;
                            stream.AvailableInput = w;
                            stream.TotalIn += z - stream.NextInputIndex;
                            stream.NextInputIndex = z;
                            writeIndex = k;
                            return Flush(r);
                        }
                        w--;
                        q |= (stream.InputBuffer[z++] & 0xff) << p;
                        p += 8;
                    }
                    // Bit 0 flags the final block; bits 1 and 2 give the block type handled by the
                    // switch below.
                    t = q & 7;
                    lastBlock = t & 1;

                    switch ((int)((uint)t >> 1))
                    {
                        // Stored block: after the 3 header bits, the rest of the current byte is
                        // skipped because LEN starts on a byte boundary. Example: with p=8,
                        // dropping 3 leaves 5, and dropping those 5 leaves p=0.
                        case 0:
                            {
                                q >>= 3;
                                p -= (3);
                                // go to byte boundary

                                t = p & 7;
                                q >>= t;
                                p -= t;
                                mode = InflateState.Lens;
                            }
                            break;
                        case 1:
                            {
                                // One-element arrays serve as out parameters for the fixed table
                                // widths and tables returned by GetFixedTrees.
                                int[] bl = new int[1];
                                int[] bm = new int[1];
                                int[][] bn = new int[1][];
                                int[][] bo = new int[1][];

                                HuffmanTreeBuilder.GetFixedTrees(bl, bm, bn, bo, stream);
                                codeDecoder.StartBlock(bl[0], bm[0], bn[0], 0, bo[0], 0);

                                q >>= 3;
                                p -= 3;

                                mode = InflateState.Codes;
                            }
                            break;
                        case 2:
                            {
                                q >>= 3;
                                p -= (3);

                                mode = InflateState.Table;
                            }
                            break;
                        // Type 3 is not a valid block type, so decoding stops with a data error.
                        case 3:
                            {
                                q >>= 3;
                                p -= (3);
                                mode = InflateState.Bad;
                                stream.Message = amc.igx(-474619885);
                                r = -3;
                                bitBuffer = q;
                                bitCount = p;
                                stream.AvailableInput = w;
                                stream.TotalIn += z - stream.NextInputIndex;
                                stream.NextInputIndex = z;
                                writeIndex = k;
                                return Flush(r);
                            }
                    }
                    break;
                case InflateState.Lens:

                    // Loads 32 bits: a 16-bit LEN followed by its 16-bit complement. p is a
                    // multiple of 8 here, so the loop stops at exactly 32 bits.
                    while (p < (32))
                    {
                        if (w != 0)
                        {
                            r = 0;
                        }
                        else
                        {
                            bitBuffer = q;
                            bitCount = p;
                            stream.AvailableInput = w;
                            stream.TotalIn += z - stream.NextInputIndex;
                            stream.NextInputIndex = z;
                            writeIndex = k;
                            return Flush(r);
                        }
                        w--;
                        q |= (stream.InputBuffer[z++] & 0xff) << p;
                        p += 8;
                    }

                    // The high half must be the bitwise complement of the low half. Example: LEN
                    // 0x0005 needs 0xFFFA above it.
                    if ((((~q) >> 16) & 0xffff) != (q & 0xffff))
                    {
                        mode = InflateState.Bad;
                        stream.Message = amc.igx(-474619656);
                        r = -3;
                        bitBuffer = q;
                        bitCount = p;
                        stream.AvailableInput = w;
                        stream.TotalIn += z - stream.NextInputIndex;
                        stream.NextInputIndex = z;
                        writeIndex = k;
                        return Flush(r);
                    }

                    storedLength = q & 0xffff;
                    // Both halves are used up, so the bit buffer is emptied and stored bytes are
                    // then copied straight from the input.
                    p = q = 0;

                    // A zero-length stored block carries no data and goes straight to the next
                    // header, or to Dry if it was the last block.
                    mode = (storedLength != 0) ? InflateState.Stored : (lastBlock != 0 ? InflateState.Dry : InflateState.Type);
                    break;
                case InflateState.Stored:
                    // Stored data needs input to copy; with none left, the call returns and
                    // resumes in this mode later.
                    if (w == 0)
                    {
                        bitBuffer = q;
                        bitCount = p;
                        stream.AvailableInput = w;
                        stream.TotalIn += z - stream.NextInputIndex;
                        stream.NextInputIndex = z;
                        writeIndex = k;
                        return Flush(r);
                    }

                    // With the window full, first wrap the writer to the start if it sits at the
                    // end and the reader has moved on. Otherwise flush to make room and recompute.
                    // If there is still no space, return so the caller can drain the output.
                    if (m == 0)
                    {
                        if (k == windowSize && readIndex != 0)
                        {
                            k = 0;
                            m = k < readIndex ? readIndex - k - 1 : windowSize - k;
                        }

                        if (m == 0)
                        {
                            writeIndex = k;
                            r = Flush(r);
                            k = writeIndex;
                            m = k < readIndex ? readIndex - k - 1 : windowSize - k;
                            if (k == windowSize && readIndex != 0)
                            {
                                k = 0;
                                m = k < readIndex ? readIndex - k - 1 : windowSize - k;
                            }

                            if (m == 0)
                            {
                                bitBuffer = q;
                                bitCount = p;
                                stream.AvailableInput = w;
                                stream.TotalIn += z - stream.NextInputIndex;
                                stream.NextInputIndex = z;
                                writeIndex = k;
                                return Flush(r);
                            }
                        }
                    }
                    r = 0;

                    // Copies the smallest of the bytes left in the block, the input available and
                    // the window space.
                    t = storedLength;
                    if (t > w)
                        t = w;
                    if (t > m)
                        t = m;

                    System.Array.Copy((System.Array)stream.InputBuffer, z, (System.Array)window, k, t);
                    z += t;
                    w -= t;
                    k += t;
                    m -= t;
                    // If bytes of the block remain, stay in Stored and continue on the next loop
                    // pass.
                    if ((storedLength -= t) != 0)
                        break;
                    mode = (lastBlock != 0 ? InflateState.Dry : InflateState.Type);
                    break;
                case InflateState.Table:

                    // The dynamic header is 14 bits: 5 for HLIT, 5 for HDIST and 4 for HCLEN, in
                    // that order from the low end.
                    while (p < (14))
                    {
                        if (w != 0)
                        {
                            r = 0;
                        }
                        else
                        {
                            bitBuffer = q;
                            bitCount = p;
                            stream.AvailableInput = w;
                            stream.TotalIn += z - stream.NextInputIndex;
                            stream.NextInputIndex = z;
                            writeIndex = k;
                            return Flush(r);
                        }
                        w--;
                        q |= (stream.InputBuffer[z++] & 0xff) << p;
                        p += 8;
                    }

                    blockHeader = t = q & 0x3fff;

                    // A 5-bit field above 29 is rejected. This caps literal/length codes at
                    // 257+29=286 and distance codes at 1+29=30.
                    if (((t & 0x1f) > 29) || (((t >> 5) & 0x1f) > 29))
                    {
                        mode = InflateState.Bad;
                        stream.Message = amc.igx(-474619681);
                        r = -3;
                        bitBuffer = q;
                        bitCount = p;
                        stream.AvailableInput = w;
                        stream.TotalIn += z - stream.NextInputIndex;
                        stream.NextInputIndex = z;
                        writeIndex = k;
                        return Flush(r);
                    }
                    // Total code lengths to read are (HLIT+257)+(HDIST+1). The existing array is
                    // reused and cleared when large enough, and replaced when too small.
                    t = (258 + (t & 0x1f) + ((t >> 5) & 0x1f));
                    if (codeLengths == null || codeLengths.Length < t)
                    {
                        codeLengths = new int[t];
                    }
                    else
                    {
                        System.Array.Clear((System.Array)codeLengths, 0, t);
                    }

                    q >>= 14;
                    p -= 14;

                    tableIndex = 0;
                    mode = InflateState.BitTree;
                    goto case InflateState.BitTree;

                case InflateState.BitTree:

                    // Reads 4+HCLEN three-bit lengths. Example: HCLEN 15 gives all 19; HCLEN 0
                    // gives 4, with the other 15 set to zero below.
                    while (tableIndex < 4 + (blockHeader >> 10))
                    {
                        while (p < (3))
                        {
                            if (w != 0)
                            {
                                r = 0;
                            }
                            else
                            {
                                bitBuffer = q;
                                bitCount = p;
                                stream.AvailableInput = w;
                                stream.TotalIn += z - stream.NextInputIndex;
                                stream.NextInputIndex = z;
                                writeIndex = k;
                                return Flush(r);
                            }
                            w--;
                            q |= (stream.InputBuffer[z++] & 0xff) << p;
                            p += 8;
                        }

                        codeLengths[codeLengthOrder[tableIndex++]] = q & 7;
                        q >>= 3;
                        p -= 3;
                    }

                    while (tableIndex < 19)
                    {
                        codeLengths[codeLengthOrder[tableIndex++]] = 0;
                    }

                    // The table width is passed in as 7. DistTree later reads lengthBits[0] as its
                    // lookup width and tableBase[0] as the tree's start in huffmanTable.
                    lengthBits[0] = 7;
                    t = treeBuilder.BuildBitLengthTree(codeLengths, lengthBits, tableBase, huffmanTable, stream);
                    // Any nonzero build result ends the call. Only -3 marks the stream Bad; other
                    // codes are returned and leave the mode unchanged.
                    if (t != 0)
                    {
                        r = t;
                        if (r == -3)
                        {
                            codeLengths = null;
                            mode = InflateState.Bad;
                        }
                        bitBuffer = q;
                        bitCount = p;
                        stream.AvailableInput = w;
                        stream.TotalIn += z - stream.NextInputIndex;
                        stream.NextInputIndex = z;
                        writeIndex = k;
                        return Flush(r);
                    }

                    tableIndex = 0;
                    mode = InflateState.DistTree;
                    goto case InflateState.DistTree;

                // Decodes all literal/length and distance code lengths with the bit-length tree,
                // in one run, until tableIndex reaches the total from the header.
                case InflateState.DistTree:

                    while (true)
                    {
                        t = blockHeader;
                        if (tableIndex >= 258 + (t & 0x1f) + ((t >> 5) & 0x1f))
                        {
                            break;
                        }

                        // Loads enough bits for one lookup. Each table entry is three ints: index
                        // 1 is the bit count of the code and index 2 its decoded value.
                        t = lengthBits[0];
                        while (p < (t))
                        {
                            if (w != 0)
                            {
                                r = 0;
                            }
                            else
                            {
                                bitBuffer = q;
                                bitCount = p;
                                stream.AvailableInput = w;
                                stream.TotalIn += z - stream.NextInputIndex;
                                stream.NextInputIndex = z;
                                writeIndex = k;
                                return Flush(r);
                            }
                            w--;
                            q |= (stream.InputBuffer[z++] & 0xff) << p;
                            p += 8;
                        }

                        t = huffmanTable[(tableBase[0] + (q & BitMaskTable.Masks[t])) * 3 + 1];

                        int v;

                        int i = huffmanTable[(tableBase[0] + (q & BitMaskTable.Masks[t])) * 3 + 2];

                        // Values 0 to 15 are code lengths and are stored directly.
                        if (i < 16)
                        {
                            q >>= t;
                            p -= t;
                            codeLengths[tableIndex++] = i;
                        }
                        else
                        {
                            // 16 repeats the previous length 3 to 6 times using 2 extra bits. 17
                            // writes zeros 3 to 10 times using 3 bits. 18 writes zeros 11 to 138
                            // times using 7 bits. Example: i=17 with extra bits 5 gives readStep 3
                            // and count 3+5=8.
                            int readStep;
                            readStep = i == 18 ? 7 : i - 14;
                            int count;
                            count = i == 18 ? 11 : 3;
                            // The code and its extra bits are both loaded before either is
                            // consumed, so an early return leaves the symbol to be decoded again.
                            while (p < t + readStep)
                            {
                                if (w != 0)
                                {
                                    r = 0;
                                }
                                else
                                {
                                    bitBuffer = q;
                                    bitCount = p;
                                    stream.AvailableInput = w;
                                    stream.TotalIn += z - stream.NextInputIndex;
                                    stream.NextInputIndex = z;
                                    writeIndex = k;
                                    return Flush(r);
                                }
                                w--;
                                q |= (stream.InputBuffer[z++] & 0xff) << p;
                                p += 8;
                            }

                            q >>= t;
                            p -= t;
                            count += q & BitMaskTable.Masks[readStep];
                            q >>= readStep;
                            p -= readStep;

                            v = tableIndex;
                            t = blockHeader;
                            // A run may not pass the end of the lengths, and code 16 needs a
                            // previous length to repeat.
                            if (v + count > 258 + (t & 0x1f) + ((t >> 5) & 0x1f) || i == 16 && v < 1)
                            {
                                codeLengths = null;
                                mode = InflateState.Bad;
                                stream.Message = amc.igx(-474619723);
                                r = -3;
                                bitBuffer = q;
                                bitCount = p;
                                stream.AvailableInput = w;
                                stream.TotalIn += z - stream.NextInputIndex;
                                stream.NextInputIndex = z;
                                writeIndex = k;
                                return Flush(r);
                            }
                            i = i == 16 ? codeLengths[v - 1] : 0;
                            do
                            {
                                codeLengths[v++] = i;
                            } while (--count != 0);
                            tableIndex = v;
                        }
                    }
                    tableBase[0] = -1;

                    {
                        // The tables are built with widths 9 and 6 for literal/length and distance
                        // codes. The values read back, with the start indexes returned in bn and
                        // bo, configure the code decoder.
                        int[] bl = new int[] { 9 };
                        int[] bm = new int[] { 6 };
                        int[] bn = new int[1];
                        int[] bo = new int[1];

                        t = blockHeader;
                        // The first HLIT+257 lengths describe literal/length codes and the next
                        // HDIST+1 describe distance codes.
                        t = treeBuilder.BuildDynamicTrees(257 + (t & 0x1f), 1 + ((t >> 5) & 0x1f), codeLengths, bl, bm, bn, bo, huffmanTable, stream);

                        if (t != 0)
                        {
                            if (t == -3)
                            {
                                codeLengths = null;
                                mode = InflateState.Bad;
                            }
                            r = t;

                            bitBuffer = q;
                            bitCount = p;
                            stream.AvailableInput = w;
                            stream.TotalIn += z - stream.NextInputIndex;
                            stream.NextInputIndex = z;
                            writeIndex = k;
                            return Flush(r);
                        }
                        codeDecoder.StartBlock(bl[0], bm[0], huffmanTable, bn[0], huffmanTable, bo[0]);
                    }
                    mode = InflateState.Codes;

                    goto case InflateState.Codes;

                case InflateState.Codes:
                    // Decode works through this object's fields, so the locals are stored before the
                    // call and reloaded after; any result other than 1 ends this call.
                    bitBuffer = q;
                    bitCount = p;
                    stream.AvailableInput = w;
                    stream.TotalIn += z - stream.NextInputIndex;
                    stream.NextInputIndex = z;
                    writeIndex = k;
                    r = codeDecoder.Decode(this, r);

                    if (r != 1)
                    {
                        return Flush(r);
                    }
                    // A result of 1 means the block's data ended. r is reset so the next block
                    // starts with a clean status, and the locals are reloaded from the fields
                    // Decode advanced.
                    r = 0;

                    z = stream.NextInputIndex;
                    w = stream.AvailableInput;
                    q = bitBuffer;
                    p = bitCount;
                    k = writeIndex;

                    m = k < readIndex ? readIndex - k - 1 : windowSize - k;

                    // Only a block flagged last moves on to Dry; any other block is followed by a
                    // new header.
                    if (lastBlock == 0)
                    {
                        mode = InflateState.Type;
                        break;
                    }
                    mode = InflateState.Dry;

                    goto case InflateState.Dry;

                // Drains the window. If unread bytes remain because output space ran out, the call
                // returns, and the next call resumes here before reporting Done.
                case InflateState.Dry:
                    writeIndex = k;
                    r = Flush(r);
                    k = writeIndex;
                    m = k < readIndex ? readIndex - k - 1 : windowSize - k;

                    if (readIndex != writeIndex)
                    {
                        bitBuffer = q;
                        bitCount = p;
                        stream.AvailableInput = w;
                        stream.TotalIn += z - stream.NextInputIndex;
                        stream.NextInputIndex = z;
                        writeIndex = k;
                        return Flush(r);
                    }
                    mode = InflateState.Done;

                    goto case InflateState.Done;

                // Done is terminal: every later call returns 1 after flushing.
                case InflateState.Done:
                    r = 1;
                    bitBuffer = q;
                    bitCount = p;
                    stream.AvailableInput = w;
                    stream.TotalIn += z - stream.NextInputIndex;
                    stream.NextInputIndex = z;
                    writeIndex = k;

                    return Flush(r);

                // Bad is terminal: every later call reports -3 until Reset.
                case InflateState.Bad:
                    r = -3;
                    bitBuffer = q;
                    bitCount = p;
                    stream.AvailableInput = w;
                    stream.TotalIn += z - stream.NextInputIndex;
                    stream.NextInputIndex = z;
                    writeIndex = k;
                    return Flush(r);

                default:
                    r = -2;
                    bitBuffer = q;
                    bitCount = p;
                    stream.AvailableInput = w;
                    stream.TotalIn += z - stream.NextInputIndex;
                    stream.NextInputIndex = z;
                    writeIndex = k;
                    return Flush(r);
            }
        }
    }

    /// <summary>
    /// Resets the state and drops the window and table arrays, so this instance cannot inflate
    /// again afterwards.
    /// </summary>
    internal void Release()
    {
        Reset();
        window = null;
        huffmanTable = null;
    }

    /// <summary>
    /// Preloads n bytes at the start of the window and marks them as already flushed, so they act
    /// only as history for back-references. n must fit in the window or Array.Copy throws.
    /// </summary>
    internal void SetInput(byte[] d, int s, int n)
    {
        System.Array.Copy((System.Array)d, s, (System.Array)window, 0, n);
        readIndex = writeIndex = n;
    }

    /// <summary>
    /// Returns 1 only while the decoder is at Lens, waiting for a stored block's length fields, and
    /// 0 otherwise.
    /// </summary>
    internal int IsFinished()
    {
        return mode == InflateState.Lens ? 1 : 0;
    }

    /// <summary>
    /// Copies pending window bytes to the output in at most two pieces: from readIndex to
    /// writeIndex, or to the window end if the data wraps, and then from the start. Example with
    /// windowSize 100, readIndex 90 and writeIndex 20: 10 bytes go first, readIndex wraps to 0,
    /// then 20 more follow.
    /// </summary>
    internal int Flush(int r)
    {
        int n;
        int i = 0;

        for (; i < 2; i++)
        {
            if (i == 0)
            {
                n = (readIndex <= writeIndex ? writeIndex : windowSize) - readIndex;
            }
            else
            {
                n = writeIndex - readIndex;
            }

            // Nothing left to copy counts as success, so a pending -5 buffer status becomes 0.
            if (n == 0)
            {
                if (r == -5)
                    r = 0;
                return r;
            }

            // Limited by output space; any bytes that do not fit stay in the window for the next
            // call.
            if (n > stream.AvailableOutput)
                n = stream.AvailableOutput;
            if (n != 0 && r == -5)
                r = 0;
            stream.AvailableOutput -= n;
            stream.TotalOut += n;
            // The checksum covers bytes as they leave the window, in output order.
            if (checker != null)
                stream.Checksum = checksum = Adler32.Update(checksum, window, readIndex, n);

            System.Array.Copy((System.Array)window, readIndex, (System.Array)stream.OutputBuffer, stream.NextOutputIndex, n);

            stream.NextOutputIndex += n;
            readIndex += n;

            // The first piece reached the window end, so reading wraps to 0. The writer wraps too
            // if it also sits at the end, which keeps both within the window.
            if (readIndex == windowSize && i == 0)
            {
                // next pointer wrap around
                readIndex = 0;
                if (writeIndex == windowSize)
                    writeIndex = 0;
            }
            else
            {
                // Skips the second piece, because the data did not wrap or output space ran out.
                i++;
            }
        }
        return r;
    }

    /// <summary>
    /// Code lengths for the current dynamic block. Set to null after table errors and reallocated
    /// by the next Table header.
    /// </summary>
    internal int[] codeLengths;
    internal int[] lengthBits = new int[1]; // dynamic table bit count
    /// <summary>
    /// One-element out parameter holding where the bit-length tree starts in huffmanTable.
    /// </summary>
    internal int[] tableBase = new int[1];

    // state maintained between inflate() calls
    private InflateState mode;       // current inflate_block state
    internal int storedLength = 0;      // mode dependent information
    /// <summary>
    /// The 14 dynamic header bits, re-read during DistTree to compute the total number of lengths.
    /// </summary>
    internal int blockHeader;
    /// <summary>
    /// Position within the code-length sequence, kept in a field so reading can resume on a later
    /// call.
    /// </summary>
    internal int tableIndex;
    internal InflateCodeDecoder codeDecoder = new InflateCodeDecoder(); // current inflate_codes state

    internal int lastBlock;       // true if this block is the last block

    internal ZStream stream; // pointer back to this zlib stream

    internal int bitCount;      // bits in bit buffer
    internal int bitBuffer = 0;      // bit buffer
    internal int[] huffmanTable;      // single malloc for tree space
    internal byte[] window;

    internal int windowSize;        // size of window
    /// <summary>
    /// readIndex is the next byte to flush and writeIndex the next byte to fill; both range from 0
    /// to windowSize.
    /// </summary>
    internal int readIndex;
    internal int writeIndex;
    internal HuffmanTreeBuilder treeBuilder = new HuffmanTreeBuilder();
    /// <summary>
    /// Only whether this is null matters: non-null turns on Adler-32 tracking in Reset and Flush.
    /// </summary>
    internal object checker;
    internal uint checksum = 0;
}
