/*
 * Wraps another block cipher and chains its blocks in the cipher block chaining pattern. When
 * encrypting, each plaintext block is mixed with the previous ciphertext before the inner cipher
 * runs. When decrypting, the inner result is mixed with the previous ciphertext afterwards.
 * UseEncryptionHeader picks the direction, takes the starting vector from a SnapshotSource
 * wrapper, passes the remaining parameters to the inner cipher and resets the chain. EncryptData
 * then handles one block per call and carries the chaining value between calls, so blocks must be
 * fed in stream order after initialization.
 */
using System;
using UnityEngine;
using Mineria.Data;

public sealed class CipherFeedbackTransform : IBlockCipher
{
    /// <summary>
    /// Starting vector from the last UseEncryptionHeader call; ResetEncryptionState copies it back
    /// into the chaining register.
    /// </summary>
    private byte[] _encryptedMessageHeader;

    /// <summary>
    /// Decryption scratch that holds the incoming ciphertext block until it becomes the next
    /// chaining value.
    /// </summary>
    private byte[] _encryptedResponseHeader;

    /// <summary>
    /// Chaining register: the starting vector at first, then the last ciphertext block.
    /// </summary>
    private byte[] _nextRequestHeader;

    /// <summary>
    /// Block length taken from the inner cipher; all three buffers have this length.
    /// </summary>
    private int _headerLength;

    private IBlockCipher _processor;

    private bool _useEnecryptionHeader = false;

    public CipherFeedbackTransform(IBlockCipher clearMessageProcessor)
    {
        _processor = clearMessageProcessor;
        _headerLength = clearMessageProcessor.HeaderLength();
        _encryptedMessageHeader = new byte[_headerLength];
        _encryptedResponseHeader = new byte[_headerLength];
        _nextRequestHeader = new byte[_headerLength];
    }
    
    public IBlockCipher GetInner()
    {
        return _processor;
    }

    public void UseEncryptionHeader(bool useEncryptionHeader, BinaryBase header)
    {
        _useEnecryptionHeader = useEncryptionHeader;
        if (header is SnapshotSource)
        {
            SnapshotSource messageHeader = (SnapshotSource)header;
            byte[] headerBytes = messageHeader.CopyData();
            // The vector must be exactly one inner block long.
            if (headerBytes.Length != _headerLength)
            {
                throw new ArgumentException(StringTable.Get(-474616850));
            }
            Array.Copy(headerBytes, 0, _encryptedMessageHeader, 0, headerBytes.Length);
            // Only the unwrapped parameters reach the inner cipher.
            header = messageHeader.GetInnerStream();
        }
        // The reset comes after the copy so the chaining register starts from the new vector.
        ResetEncryptionState();
        _processor.UseEncryptionHeader(_useEnecryptionHeader, header);
    }

    public string ContentType
    {
        get
        {
            return _processor.ContentType + StringTable.Get(-474616916);
        }
    }

    public bool IsHttp
    {
        get
        {
            return false;
        }
    }

    public int HeaderLength()
    {
        return _processor.HeaderLength();
    }

    public int EncryptData(byte[] plaintext, int offset, byte[] targetBuffer, int targetIndex)
    {
        int len;
        if (_useEnecryptionHeader)
        {
            len = EncryptIn(plaintext, offset, targetBuffer, targetIndex);
        }
        else
        {
            len = EncryptOut(plaintext, offset, targetBuffer, targetIndex);
        }
        return len;
    }

    public void ResetEncryptionState()
    {
        Array.Copy(_encryptedMessageHeader, 0, _nextRequestHeader, 0, _encryptedMessageHeader.Length);
        Array.Clear(_encryptedResponseHeader, 0, _encryptedResponseHeader.Length);
        _processor.ResetEncryptionState();
    }

    private int EncryptIn(byte[] plaintext, int offset, byte[] targetBuffer, int targetIndex)
    {
        if (offset + _headerLength > plaintext.Length)
        {
            throw new ServiceException(StringTable.Get(-474617020));
        }
        // The register is XORed with the plaintext, encrypted, and the ciphertext becomes the next
        // register, so C1 = E(P1 xor IV) and C2 = E(P2 xor C1).
        for (int i = 0; i < _headerLength; i++)
        {
            _nextRequestHeader[i] ^= plaintext[offset + i];
        }
        int result = _processor.EncryptData(_nextRequestHeader, 0, targetBuffer, targetIndex);
        Array.Copy(targetBuffer, targetIndex, _nextRequestHeader, 0, _nextRequestHeader.Length);
        return result;
    }

    private int EncryptOut(byte[] source, int sourceIndex, byte[] targetBuffer, int targetIndex)
    {
        if (sourceIndex + _headerLength > source.Length)
        {
            throw new ServiceException(StringTable.Get(-474617020));
        }
        // The ciphertext is saved before the inner call because, when input and output are the
        // same array, decrypting in place would overwrite it.
        Array.Copy(source, sourceIndex, _encryptedResponseHeader, 0, _headerLength);
        int result = _processor.EncryptData(source, sourceIndex, targetBuffer, targetIndex);
        // Plaintext is the inner result XOR the previous register, e.g. P1 = D(C1) xor IV.
        for (int i = 0; i < _headerLength; i++)
        {
            targetBuffer[targetIndex + i] ^= _nextRequestHeader[i];
        }
        // The swap makes the saved ciphertext the new register and reuses the old register as
        // scratch, with no allocation.
        byte[] array = _nextRequestHeader;
        _nextRequestHeader = _encryptedResponseHeader;
        _encryptedResponseHeader = array;
        return result;
    }

    /// <summary>
    /// Standard block-cipher member names forwarded to the methods above; partial blocks are
    /// refused because IsHttp is false.
    /// </summary>
    public string AlgorithmName => ContentType;
    public bool IsPartialBlockOkay => IsHttp;
    public int GetBlockSize() => HeaderLength();
    public void Init(bool forEncryption, BinaryBase parameters) => UseEncryptionHeader(forEncryption, parameters);
    public int ProcessBlock(byte[] input, int inputOffset, byte[] output, int outputOffset) => EncryptData(input, inputOffset, output, outputOffset);
    public void Reset() => ResetEncryptionState();
}
