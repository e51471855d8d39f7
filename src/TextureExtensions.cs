using System;
using UnityEngine;

/// <summary>
/// Texture helpers that produce new textures or change a texture in place.
/// </summary>
public static class TextureExtensions
{
  public static Texture2D Downscale(this Texture2D texture2d, int pixelation)
  {
    // Takes every pixelation-th pixel, with no averaging. A 100x60 source with a factor of 4 gives
    // 25x15 and uses source pixels (0,0), (4,0) and so on. Integer division drops the leftover
    // edge pixels.
    Texture2D dest = new Texture2D(texture2d.width / pixelation, texture2d.height / pixelation, TextureFormat.RGB24, false);
    Color[] destPixels = dest.GetPixels();
    Color[] sourcePixels = texture2d.GetPixels();

    for (int i = 0; i < destPixels.Length; i++)
    {
      int x = i % dest.width * pixelation;
      int y = i / dest.width * pixelation;
      if (y * texture2d.width + x < sourcePixels.Length)
      {
        destPixels[i] = sourcePixels[y * texture2d.width + x];
      }
    }

    dest.SetPixels(destPixels);
    dest.Apply();
    return dest;
  }

  /// <summary>
  /// Runs a horizontal pass and then a vertical pass, keeping running sums. Only r, g and b are
  /// averaged. The source texture is changed and returned.
  /// </summary>
  public static Texture2D Blur(this Texture2D source, int radius)
  {
    //implements box blur.
    Color[] sourcePixels = source.GetPixels();
    Color[] targetPixels;

    int width;
    int height;

    int x;
    int y;

    int xx;
    int radius2;

    int j;

    Color d;

    int width1;
    int width2;
    int yp;

    float tr;
    float tg;
    float tb;

    width = source.width;
    height = source.height;

    // The window spans 2*radius2+1 pixels, so radius 5 gives radius2 = 2 and a 5-pixel window.
    radius2 = radius / 2;

    yp = 0;

    // A single scratch buffer, sized to the longer side, serves both rows and columns.
    targetPixels = new Color[Math.Max(width, height)];

    for (y = 0; y < height; y++)
    {
      tr = tg = tb = 0;
      xx = 0;

      for (x = -radius2; x < width; x++)
      {
        // The pixel leaving the window is subtracted and the one entering is added. xx counts the
        // pixels inside, so edges average over fewer pixels.
        j = x - radius2 - 1;
        if (j >= 0)
        {
          d = sourcePixels[yp + j];
          tr -= d.r;
          tg -= d.g;
          tb -= d.b;

          xx--;
        }

        j = x + radius2;
        if (j < width)
        {
          d = sourcePixels[yp + j];
          tr += d.r;
          tg += d.g;
          tb += d.b;

          xx++;
        }

        if (x >= 0)
        {
          targetPixels[x].r = tr / xx;
          targetPixels[x].g = tg / xx;
          targetPixels[x].b = tb / xx;
        }
      }

      for (x = 0; x < width; x++)
      {
        targetPixels[x].a = sourcePixels[yp + x].a;
        sourcePixels[yp + x] = targetPixels[x];
      }

      yp += width;
    }

    // Offsets that reach the leaving and entering rows relative to yp in the vertical pass.
    width1 = -(radius2 + 1) * width;
    width2 = radius2 * width;

    for (x = 0; x < width; x++)
    {
      xx = 0;

      tr = tg = tb = 0;
      yp = -radius2 * width + x;

      for (y = -radius2; y < height; y++)
      {
        j = y - radius2 - 1;
        if (j >= 0)
        {
          d = sourcePixels[yp + width1];
          tr -= d.r;
          tg -= d.g;
          tb -= d.b;

          xx--;
        }

        j = y + radius2;
        if (j < height)
        {
          d = sourcePixels[yp + width2];
          tr += d.r;
          tg += d.g;
          tb += d.b;

          xx++;
        }

        if (y >= 0)
        {
          targetPixels[y].r = tr / xx;
          targetPixels[y].g = tg / xx;
          targetPixels[y].b = tb / xx;
        }

        yp += width;
      }

      for (y = 0; y < height; y++)
      {
        targetPixels[y].a = sourcePixels[y * width + x].a;
        sourcePixels[y * width + x] = targetPixels[y];
      }
    }

    source.SetPixels(sourcePixels);
    source.Apply();
    return source;
  }
}
