/*
 * Stores sprites under path-like keys in a serializable list and answers lookups through a
 * dictionary built lazily from that list; adding a sprite discards the dictionary so the next
 * lookup rebuilds it.
 */
using System;
using System.Collections.Generic;
using Mineria.Utils;

namespace Mineria.GUI
{
    [Serializable]
    public class Unity2DSpriteData
    {
        public string Path;
        public UnityEngine.Sprite Sprite;
    }

    public class Unity2DSpriteCollection:UnityEngine.ScriptableObject
    {
        private Dictionary<string,UnityEngine.Sprite> _mapSprites=null;

        public List<Unity2DSpriteData> Sprites=new List<Unity2DSpriteData>();

        public void AddSprite(string path,UnityEngine.Sprite sp)
        {
            // The key drops the file extension: for "Icons/coin.png" with sprite "coin" the key is
            // Icons/coin, while "Icons/sheet.png" with sprite "coin_0" nests the sprite as
            // Icons/sheet/coin_0.
            if(System.IO.Path.GetFileNameWithoutExtension(path)==sp.name)
            {
                path=System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path),sp.name);
            }
            else
            {
                path=System.IO.Path.Combine(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(path),System.IO.Path.GetFileNameWithoutExtension(path)),sp.name);
            }

            Sprites.Add(new Unity2DSpriteData(){Path=path,Sprite=sp});
            lock(this)
            {
                _mapSprites=null;
            }
        }

        public UnityEngine.Sprite GetSprite(string path)
        {
            if(_mapSprites==null)
            {
                lock(this)
                {
                    // Rechecked inside the lock so only one caller builds the map; two entries
                    // with the same key make Dictionary.Add throw during the rebuild.
                    if(_mapSprites==null)
                    {
                        _mapSprites=new Dictionary<string, UnityEngine.Sprite>();
                        for(int i=0;i<Sprites.Count;++i)
                        {
                            _mapSprites.Add(Sprites[i].Path,Sprites[i].Sprite);
                        }
                    }
                }
            }

            UnityEngine.Sprite sprite=null;
            // An unknown key returns null.
            _mapSprites.TryGetValue(path,out sprite);
            return sprite;
        }
    }
}
