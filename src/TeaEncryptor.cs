/*
 * Encrypts single 8-byte blocks with 32 TEA rounds under a 128-bit key given to Init. Init must
 * succeed before ProcessBlock, which checks both buffers and reads the block and key as big-endian
 * 32-bit words. Only the encrypting direction exists: ProcessBlock runs the same rounds whichever
 * flag Init received.
 */
using System;

/// <summary>
/// Encrypts blocks of 8 bytes with the TEA block cipher.
/// </summary>
public sealed class TeaEncryptor : IBlockCipher
{
    private uint m_key0;
    private uint m_key1;
    private uint m_key2;
    private uint m_key3;
    /// <summary>
    /// False until Init accepts a key; ProcessBlock throws InvalidOperationException before then.
    /// </summary>
    private bool m_initialised;

    public TeaEncryptor()
    {
        m_initialised = false;
    }

    public string Name
    {
        get { return string.Empty; }
    }

    public bool SupportsPartialBlocks
    {
        get { return false; }
    }

    public string AlgorithmName => Name;
    public bool IsPartialBlockOkay => SupportsPartialBlocks;

    public int GetBlockSize()
    {
        return 8;
    }

    public void Init(bool a_forEncryption, BinaryBase a_parameters)
    {
        // Any parameter type other than BinaryPayload throws, and the key is taken from a copy of
        // the payload's bytes.
        if(!(a_parameters is BinaryPayload))
        {
            throw new ArgumentException("Invalid parameters: " + a_parameters.GetType().FullName);
        }

        m_initialised = true;
        BinaryPayload payload = (BinaryPayload)a_parameters;
        _SetKey(payload.CopyBytes());
    }

    public int ProcessBlock(byte[] a_input, int a_inputOffset, byte[] a_output, int a_outputOffset)
    {
        if(!m_initialised)
        {
            throw new InvalidOperationException(string.Concat(Name, " not initialised"));
        }
        // A 16-byte input allows offsets up to 8; offset 9 would need bytes up to 17 and throws.
        if(a_inputOffset + 8 > a_input.Length)
        {
            throw new ServiceException("Input buffer too short");
        }
        if(a_outputOffset + 8 > a_output.Length)
        {
            throw new ServiceException("Output buffer too short");
        }
        return _EncryptBlock(a_input, a_inputOffset, a_output, a_outputOffset);
    }

    /// <summary>
    /// No state changes between blocks, so there is nothing to reset and the key stays set.
    /// </summary>
    public void Reset()
    {
    }

    private void _SetKey(byte[] a_key)
    {
        // Reads bytes 0 to 15 as four big-endian words, so the payload must hold at least 16
        // bytes; bytes past 15 are not used.
        m_key0 = EndianBitConverter.ReadUInt32BigEndian(a_key, 0);
        m_key1 = EndianBitConverter.ReadUInt32BigEndian(a_key, 4);
        m_key2 = EndianBitConverter.ReadUInt32BigEndian(a_key, 8);
        m_key3 = EndianBitConverter.ReadUInt32BigEndian(a_key, 12);
    }

    private int _EncryptBlock(byte[] a_input, int a_inputOffset, byte[] a_output, int a_outputOffset)
    {
        uint v0 = EndianBitConverter.ReadUInt32BigEndian(a_input, a_inputOffset);
        uint v1 = EndianBitConverter.ReadUInt32BigEndian(a_input, a_inputOffset + 4);
        uint sum = 0u;
        // Each round adds the constant to sum, then mixes each half with the other half and two
        // key words. uint arithmetic wraps modulo 2^32, so the overflow is part of the result.
        for(int i = 0; i != 32; i++)
        {
            sum += 2654435769u;
            v0 += ((v1 << 4) + m_key0) ^ (v1 + sum) ^ ((v1 >> 5) + m_key1);
            v1 += ((v0 << 4) + m_key2) ^ (v0 + sum) ^ ((v0 >> 5) + m_key3);
        }
        EndianBitConverter.WriteUInt32BigEndian(v0, a_output, a_outputOffset);
        EndianBitConverter.WriteUInt32BigEndian(v1, a_output, a_outputOffset + 4);
        // Always reports 8 bytes written.
        return 8;
    }
}
