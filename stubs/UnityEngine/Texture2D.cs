// Stand-in for the engine's Texture2D: keeps its size and pixels; LoadImage reads the size of a PNG or JPEG, EncodeToPNG writes a real PNG.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Texture2D : Texture
	{
		private Color[] m_texels;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
		{
		}

		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			Resize(width, height);
		}

		private void Resize(int w, int h)
		{
			width = w;
			height = h;
			m_texels = new Color[w * h];
		}

		/// <summary>Pixels row by row from the bottom left, as the engine gives them.</summary>
		public Color[] GetPixels()
		{
			return (Color[])m_texels.Clone();
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length != m_texels.Length)
			{
				throw new ArgumentException("SetPixels needs one colour for each pixel of the texture");
			}
			colors.CopyTo(m_texels, 0);
		}

		public void Apply()
		{
		}

		/// <summary>Nothing is rendered here, so there are no screen pixels to read; the texture keeps its own.</summary>
		public void ReadPixels(Rect source, int destX, int destY)
		{
		}

		/// <summary>Takes the size of a PNG or JPEG image; its pixels are not decoded and read as clear.</summary>
		public bool LoadImage(byte[] data)
		{
			if (data == null)
			{
				return false;
			}
			if (data.Length >= 24 && data[0] == 0x89 && data[1] == (byte)'P' && data[2] == (byte)'N' && data[3] == (byte)'G')
			{
				Resize(ReadInt(data, 16, 4), ReadInt(data, 20, 4));
				return true;
			}
			if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
			{
				int i = 2;
				while (i + 9 < data.Length && data[i] == 0xFF)
				{
					byte marker = data[i + 1];
					if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
					{
						Resize(ReadInt(data, i + 7, 2), ReadInt(data, i + 5, 2));
						return true;
					}
					i += 2 + ReadInt(data, i + 2, 2);
				}
			}
			return false;
		}

		private static int ReadInt(byte[] data, int offset, int count)
		{
			int v = 0;
			for (int i = 0; i < count; i++)
			{
				v = (v << 8) | data[offset + i];
			}
			return v;
		}

		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
			{
				for (int y = height - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					for (int x = 0; x < width; x++)
					{
						Color32 c = m_texels[y * width + x];
						z.Write(new byte[] { c.r, c.g, c.b, c.a }, 0, 4);
					}
				}
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] header = new byte[13];
			WriteInt(header, 0, width);
			WriteInt(header, 4, height);
			header[8] = 8;
			header[9] = 6;
			WriteChunk(png, "IHDR", header);
			WriteChunk(png, "IDAT", raw.ToArray());
			WriteChunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void WriteInt(byte[] b, int offset, int v)
		{
			b[offset] = (byte)(v >> 24);
			b[offset + 1] = (byte)(v >> 16);
			b[offset + 2] = (byte)(v >> 8);
			b[offset + 3] = (byte)v;
		}

		private static void WriteChunk(Stream s, string type, byte[] data)
		{
			byte[] chunk = new byte[data.Length + 12];
			WriteInt(chunk, 0, data.Length);
			for (int i = 0; i < 4; i++)
			{
				chunk[4 + i] = (byte)type[i];
			}
			data.CopyTo(chunk, 8);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < chunk.Length - 4; i++)
			{
				crc ^= chunk[i];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			WriteInt(chunk, chunk.Length - 4, (int)~crc);
			s.Write(chunk, 0, chunk.Length);
		}
	}
}
