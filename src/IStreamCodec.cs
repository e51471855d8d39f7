/*
 * Writes byte ranges or text to a stream and reads from one into buffers, each call returning an
 * int.
 */
using System.IO;

public interface IStreamCodec {
    int Write(byte[] buffer, int offset, int count, Stream stream);
    int Read(byte[] buffer, int offset, int count, Stream stream);
    int Write(string text, Stream stream);
}
