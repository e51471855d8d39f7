/*
 * Fills the atlas material's texture from PNG bytes stored as a Resources TextAsset, and only when
 * the texture is still unset. A missing resource leaves the material untouched.
 */
using System;
using System.Text.RegularExpressions;

using UnityEngine;

namespace Mineria.GUI
{
    public class UIAtlasPNG : UIAtlas
    {
        public string pngPath;
        public string texturePath;

        public void LoadAtlas()
        {
            if(spriteMaterial.mainTexture == null) {
                // Turns an asset path into a Resources path by removing "assets/resources/" and
                // ".png" case-insensitively, for example "Assets/Resources/UI/atlas.png" becomes
                // "UI/atlas".
                string path = Regex.Replace(pngPath, "assets/resources/", string.Empty, RegexOptions.IgnoreCase);
                path = Regex.Replace(path, "\\.png", string.Empty, RegexOptions.IgnoreCase);
                if(!string.IsNullOrEmpty(path)) {
                    TextAsset byteData = Resources.Load(path, typeof(TextAsset)) as TextAsset;
                    if(byteData == null) return;
                    // The 4x4 size is a placeholder; LoadImage resizes the texture to the decoded
                    // PNG.
                    Texture2D atlasTexture = new Texture2D(4, 4);
                    atlasTexture.LoadImage(byteData.bytes);
                    atlasTexture.Apply();
                    spriteMaterial.mainTexture = atlasTexture;
                    MarkAsChanged();

                    byteData = null;
                    atlasTexture = null;
                }
            }
        }
    }
}
