/*
 * Encodes bytes as Base64 text and decodes Base64 text back to bytes, writing every output byte to
 * a Stream. The constructor fills DecodeTable as the inverse of the 64-entry alphabet, so the
 * decoders can map each input character straight to its 6-bit value. The byte-array Write packs
 * each 3 bytes into 4 characters and pads a 1- or 2-byte tail. The byte-array Read and the string
 * Write both decode. They trim trailing whitespace, skip whitespace inside the data, loop over
 * every quad except the last, and pass the final four characters to DecodeFinalQuad, which uses
 * padding to count the bytes those characters carry.
 */
using System.IO;

public
class Base64Codec2 : IStreamCodec
{
   /// <summary>
   /// An index from 0 to 63 picks the output character for one 6-bit value.
   /// </summary>
   protected readonly
   byte [] Base64Alphabet = { 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 77, 78, 79, 80, 81, 82, 83, 84, 85, 86, 87, 88, 89, 90, 97, 98, 99, 100, 101, 102, 103, 104, 105, 106, 107, 108, 109, 110, 111, 112, 113, 114, 115, 116, 117, 118, 119, 120, 121, 122, 48, 49, 50, 51, 52, 53, 54, 55, 56, 57, 43, 47 }
;
   /// <summary>
   /// Written after a 1- or 2-byte tail and looked for in the final quad by DecodeFinalQuad.
   /// </summary>
   protected
   byte            PaddingByte = 61;
   protected readonly
   byte [] DecodeTable = new byte[128];


   public
   Base64Codec2 ()
      : base ()
   {
      BuildDecodeTable();
      return;
   }

   protected
   void BuildDecodeTable ()
   {
      int            index;

      for (index = 0; index < Base64Alphabet.Length; index++)
      {
         DecodeTable[(int) Base64Alphabet[index]] = (byte) index;
      }
      return;
   }

   /// <summary>
   /// Encodes c bytes of a starting at offset b and returns the number of characters written.
   /// Example: c = 5 gives f = 2 and g = 3, so one full group writes 4 characters and the 2-byte
   /// tail writes 3 plus one padding byte, for a return of 4 + 4 = 8.
   /// </summary>
   public
   int Write (byte [] a, int b, int c, Stream d)
   {
      int             e;
      int             f;
      int             g;
      int             h;
      int             k;
      int             m;
      int             p;
      int             r;
      int             s;
      int             t;
      int             w;
      int             x;

      f = c % 3;
      g = c - f;
      for (e = b; e < b + g; e += 3)
      {
         p = a[e] & 255;
         r = a[e + 1] & 255;
         s = a[e + 2] & 255;

         // A group p, r, s splits into four 6-bit indices: the top 6 bits of p; the low 2 of p
         // with the top 4 of r; the low 4 of r with the top 2 of s; and the low 6 of s.
         d.WriteByte (Base64Alphabet [(p >> 2) & 63]);
         d.WriteByte (Base64Alphabet [(p << 4 | r >> 4) & 63]);
         d.WriteByte (Base64Alphabet [(r << 2 | s >> 6) & 63]);
         d.WriteByte (Base64Alphabet [s & 63]);
      }
      switch (f)
      {
         case 0:
         {
            break;
         }
         case 1:
         {
            // One leftover byte gives two characters, the second holding its low 2 bits shifted up
            // by 4, followed by two padding bytes.
            h = a[b + g] & 255;
            k = h >> 2 & 63;
            m = h << 4 & 63;

            d.WriteByte (Base64Alphabet[k]);
            d.WriteByte (Base64Alphabet[m]);

            d.WriteByte (PaddingByte);
            d.WriteByte (PaddingByte);
            break;
         }
         case 2:
         {
            // Two leftover bytes give three characters from 16 bits padded with zeros to 18,
            // followed by one padding byte.
            h = a[b + g] & 255;
            t = a[b + g + 1] & 255;

            k = h >> 2 & 63;
            m = (h << 4 | t >> 4) & 63;
            w = t << 2 & 63;

            d.WriteByte (Base64Alphabet[k]);
            d.WriteByte (Base64Alphabet[m]);
            d.WriteByte (Base64Alphabet[w]);

            d.WriteByte (PaddingByte);
            break;
         }
      }
      x = (g / 3) * 4;
      return x + ((f == 0) ? 0 : 4);
   }

   private
   bool IsWhitespace (char a)
   {
      return a == '\n' || a == '\r' || a == '\t' || a == ' ';
   }

   /// <summary>
   /// Decodes c bytes of text from a at offset b and returns how many bytes it wrote. f first moves
   /// back past trailing whitespace so the final quad is the last four real characters; the loop
   /// stops before them (g = f - 4) so DecodeFinalQuad can deal with padding.
   /// </summary>
   public
   int Read (byte [] a, int b, int c, Stream d)
   {
      int             e;
      int             f;
      int             g;
      int             h;
      byte            k;
      byte            m;
      byte            p;
      byte            r;

      h = 0;
      {
         for (f = b + c; f > b; f--)
         {
            if (!IsWhitespace ((char) a[f - 1]))
            {
               break;
            }
         }
      }
      e = b;
      g = f - 4;
      e = SkipWhitespace (a, e, g);
      while (e < g)
      {
         // Whitespace is skipped before each of the four characters, so line breaks may fall
         // anywhere inside a quad except the final one.
         p = DecodeTable[a[e++]];
         e = SkipWhitespace (a, e, g);
         k = DecodeTable[a[e++]];
         e = SkipWhitespace (a, e, g);
         m = DecodeTable[a[e++]];
         e = SkipWhitespace (a, e, g);
         r = DecodeTable[a[e++]];

         // Reverses the encoder's split: the 6 bits of p with the top 2 of k, the low 4 of k with
         // the top 4 of m, and the low 2 of m with all 6 of r.
         d.WriteByte ((byte) ((p << 2) | (k >> 4)));
         d.WriteByte ((byte) ((k << 4) | (m >> 2)));
         d.WriteByte ((byte) ((m << 6) | r));
         h += 3;
         e = SkipWhitespace (a, e, g);
      }
      h += DecodeFinalQuad (d, (char) a[f - 4], (char) a[f - 3], (char) a[f - 2], (char) a[f - 1]);
      return h;
   }

   private
   int SkipWhitespace (byte [] a, int b, int c)
   {
      while (b < c && IsWhitespace ((char) a[b]))
      {
         b++;
      }
      return b;
   }

   /// <summary>
   /// Despite its name, this decodes a whole string the same way Read decodes a byte range,
   /// scanning from index 0 to the trimmed end d, and returns the byte count.
   /// </summary>
   public
   int Write (string a, Stream b)
   {
      int             c;
      int             d;
      int             e;
      int             f;
      int             g;
      int             h;
      int             k;
      int             m;

      f = 0;
      for (d = a.Length; d > 0; d--)
      {
         if (!IsWhitespace (a[d - 1]))
         {
            break;
         }
      }
      c = 0;
      e = d - 4;
      c = SkipWhitespace (a, c, e);
      while (c < e)
      {
         k = DecodeTable[a[c++]];
         c = SkipWhitespace (a, c, e);
         g = DecodeTable[a[c++]];
         c = SkipWhitespace (a, c, e);
         h = DecodeTable[a[c++]];
         c = SkipWhitespace (a, c, e);
         m = DecodeTable[a[c++]];

         b.WriteByte ((byte) ((k << 2) | (g >> 4)));
         b.WriteByte ((byte) ((g << 4) | (h >> 2)));
         b.WriteByte ((byte) ((h << 6) | m));
         f += 3;
         c = SkipWhitespace (a, c, e);
      }
      f += DecodeFinalQuad (b, a[d - 4], a[d - 3], a[d - 2], a[d - 1]);
      return f;
   }

   /// <summary>
   /// Padding in the third position means one data byte, padding only in the fourth means two, and
   /// no padding means three; the return value is that count. Example: two characters followed by
   /// two padding bytes write one byte and return 1.
   /// </summary>
   private
   int DecodeFinalQuad (Stream a, char b, char c, char d, char e)
   {
      byte            f;
      byte            g;
      byte            h;

      if (d == PaddingByte)
      {
         byte        k;
         byte        m;

         k = DecodeTable[(int) b];
         m = DecodeTable[(int) c];

         a.WriteByte ((byte) ((k << 2) | (m >> 4)));
         return 1;
      }
      else if (e == PaddingByte)
      {
         byte        p;
         byte        r;

         p = DecodeTable[(int) b];
         f = DecodeTable[(int) c];
         r = DecodeTable[(int) d];

         a.WriteByte ((byte) ((p << 2) | (f >> 4)));
         a.WriteByte ((byte) ((f << 4) | (r >> 2)));
         return 2;
      }
      else
      {
         byte        t;
         byte        w;

         t = DecodeTable[(int) b];
         g = DecodeTable[(int) c];
         h = DecodeTable[(int) d];
         w = DecodeTable[(int) e];

         a.WriteByte ((byte) ((t << 2) | (g >> 4)));
         a.WriteByte ((byte) ((g << 4) | (h >> 2)));
         a.WriteByte ((byte) ((h << 6) | w));
         return 3;
      }
   }

   private
   int SkipWhitespace (string a, int b, int c)
   {
      while (b < c && IsWhitespace (a[b]))
      {
         b++;
      }
      return b;
   }
}
