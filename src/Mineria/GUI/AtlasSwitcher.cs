/*
 * A scene-wide singleton that sizes the NGUI root and switches each configured reference atlas
 * between SD and HD resources. It chooses the resolution by comparing screen height with the
 * root's manual height. It repeats this at start and after each later scene load. It also turns UI
 * subtrees gray and back. Sprites are pointed at cached "<name>(GRAY)" atlas copies with a
 * grayscale shader, and 2D sprites and textures have "Color" in their shader name swapped for
 * "Grayscale". Each of these operations walks the transform hierarchy recursively.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections.Generic;

namespace Mineria.GUI
{
    public class AtlasSwitcher : MonoBehaviour
    {
        private static AtlasSwitcher s_instance;

        public static AtlasSwitcher Instance
        {
            get
            {
                if (s_instance == null)
                {
                    // Lazily found or created on first access, then cached in s_instance.
                    s_instance = ResourceHelper.FindOrCreateSingleton<AtlasSwitcher>();
                }
                return s_instance;
            }
        }

        private AtlasType _atlasType;

        [System.Serializable]
        public class AtlasSetting
        {
            public UIAtlas ReferenceAtlas;
            public string AtlasPathSD;
            public string AtlasPathHD;
        }

        public AtlasSetting[] Atlas;
        public Unity2DSpriteCollection SpriteCollection;

        public enum AtlasType
        {
            SD,
            HD
        }

        public AtlasType CurrentAtlas
        {
            get { return _atlasType; }
            // Every assignment runs _UpdateAtlas, even when the value does not change.
            set
            {
                _atlasType = value;
                _UpdateAtlas();
            }
        }

        /// <summary>
        /// Linear search by reference atlas name; returns null when Atlas is null or nothing
        /// matches.
        /// </summary>
        public UIAtlas GetAtlasByName(string name)
        {
            UIAtlas atlas = null;
            if (Atlas != null)
            {
                for (int i = 0; i < Atlas.Length; i++)
                {
                    if (Atlas[i].ReferenceAtlas.name == name)
                    {
                        atlas = Atlas[i].ReferenceAtlas;
                        break;
                    }
                }
			}
			return atlas;
        }

        public Sprite GetSpriteByName(string name)
        {
            // try 2d sprite collection.
            if (SpriteCollection != null)
            {
                return SpriteCollection.GetSprite(name);
            }
            return null;
        }

        public int PhoneHeight = 1080;
        public int TabletHeight = 1536;
        public int MinimalWidth = 1920;
        // Use this for initialization
        void Start()
        {
            _UpdateUIRoot();
            // Start runs once, so this subscription is what re-applies sizing and atlas choice
            // after each later scene load.
            SceneManager.sceneLoaded += SceneManager_SceneLoaded;
        }

        private void SceneManager_SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            _UpdateUIRoot();
        }

        private void _UpdateUIRoot()
        {
            UIRoot root = FindObjectOfType<UIRoot>();
            if (root != null)
            {
                UIRootScale.UpdateUIRoot(root, PhoneHeight, TabletHeight, MinimalWidth);

                // Runs after UpdateUIRoot, so it uses the adjusted manualHeight. With manualHeight
                // 1080, a screen 500 pixels high (below 540) picks SD, and one 720 pixels high
                // picks HD.
                CurrentAtlas = Screen.height < root.manualHeight / 2 ? AtlasType.SD : AtlasType.HD;
            }
        }

        void _UpdateAtlas()
        {
            foreach (var atlas in Atlas)
            {
                var pPath = _atlasType == AtlasType.SD ? atlas.AtlasPathSD : atlas.AtlasPathHD;
                // Loads only when there is no replacement yet or the path does not end with the
                // current replacement's name. For a path ending in MainHD with a replacement named
                // MainHD, nothing is reloaded.
                if (atlas.ReferenceAtlas.replacement == null || !pPath.EndsWith(atlas.ReferenceAtlas.replacement.name))
                {
                    atlas.ReferenceAtlas.replacement = Resources.Load(pPath, typeof(UIAtlas)) as UIAtlas;
                }

                // LoadAtlas is called on every update for PNG-backed replacements, including when
                // the replacement was kept.
                var pngAtlas = atlas.ReferenceAtlas.replacement as UIAtlasPNG;
                if (pngAtlas != null)
                {
                    pngAtlas.LoadAtlas();
                }
            }
        }

        public static UIAtlas GetGrayscaleAtals(string name)
        {
            return Instance._GetGrayscaleAtlas(name);
        }

        public static void SetGrayscaleAtals(GameObject go)
        {
            // A fresh per-call map means each distinct atlas is resolved to its gray copy once per
            // traversal.
            Instance._SetGrayscaleAtals(go.transform, new Dictionary<string, UIAtlas>());
        }

        public static void ClearGrayscaleAtlas(GameObject go)
        {
            // Maps reference names to the original atlases, so "(GRAY)" atlases can be swapped
            // back.
            Instance._ClearGrayscaleAtals(go.transform, Instance._GetAtlasMap());
        }

        public static bool GraysacleAtlasExists(GameObject go)
        {
            return Instance._GraysacleAtlasExists(go.transform);
        }

        private Dictionary<string, UIAtlas> _GetAtlasMap()
        {
            Dictionary<string, UIAtlas> retAtlasMap = new Dictionary<string, UIAtlas>();
            foreach (AtlasSetting setting in Atlas)
            {
                // Dictionary.Add throws if two settings share a reference atlas name.
                retAtlasMap.Add(setting.ReferenceAtlas.name, setting.ReferenceAtlas);
            }

            return retAtlasMap;
        }

        private UIAtlas _GetGrayscaleAtlas(string name)
        {
            UIAtlas atlas = null;
            for (int i = 0; i < Atlas.Length; i++)
            {
                if (Atlas[i].ReferenceAtlas.name == name)
                {
                    // Reuses a gray atlas object created earlier; GameObject.Find only returns
                    // active objects.
                    GameObject grayObject = GameObject.Find(name + "(GRAY)");
                    if (grayObject == null)
                    {
                        atlas = _CreateGrayscaleAtlas(Atlas[i].ReferenceAtlas);
                    }
                    else
                    {
                        atlas = grayObject.GetComponent<UIAtlas>();
                    }

                    break;
                }
            }

            return atlas;
        }

        private UIAtlas _CreateGrayscaleAtlas(UIAtlas atlas)
        {
            UIAtlas retAtlas = atlas;

            // Only shaders whose name contains "Color" get a gray copy; otherwise the original
            // atlas is returned, and sprites that use it stay in color.
            if (atlas.spriteMaterial.shader.name.Contains("Color"))
            {
                Material newMaterial = new Material(atlas.spriteMaterial);
                // Shader.Find returns null if no shader exists under the replaced name.
                newMaterial.shader = Shader.Find(newMaterial.shader.name.Replace("Color", "Grayscale"));
                GameObject obj = new GameObject(atlas.name + "(GRAY)");
                retAtlas = obj.AddComponent<UIAtlas>();
                retAtlas.spriteList = atlas.spriteList;
                retAtlas.spriteMaterial = newMaterial;
                retAtlas.pixelSize = atlas.pixelSize;
            }

            return retAtlas;
        }

        private void _SetGrayscaleAtals(Transform obj, Dictionary<string, UIAtlas> mapAtlas)
        {
            // UISprite
            UISprite[] sprites = obj.GetComponents<UISprite>();
            if (sprites != null)
            {
                for (int i = 0; i < sprites.Length; i++)
                {
                    UIAtlas atlas = null;
                    // The cache is keyed by the sprite's current atlas name, so sprites sharing an
                    // atlas reuse one lookup.
                    if (mapAtlas.ContainsKey(sprites[i].atlas.name))
                    {
                        atlas = mapAtlas[sprites[i].atlas.name];
                    }
                    else
                    {
                        atlas = _GetGrayscaleAtlas(sprites[i].atlas.name);
                        
                        if (atlas != null)
                        {
                            mapAtlas.Add(sprites[i].atlas.name, atlas);
                        }
                    }

                    if (atlas != null)
                    {
                        sprites[i].atlas = atlas;
                    }
                }
            }

            // UI2DSprite
            UI2DSprite[] sprites2D = obj.GetComponents<UI2DSprite>();
            if (sprites2D != null)
            {
                for (int i = 0; i < sprites2D.Length; i++)
                {
                    // 2D sprites and textures have no atlas, so the shader is swapped in place by
                    // name.
                    if (sprites2D[i].shader.name.Contains("Color"))
                    {
                        sprites2D[i].shader = Shader.Find(sprites2D[i].shader.name.Replace("Color", "Grayscale"));
                    }
                }
            }

            // UITexture
            UITexture[] textures = obj.GetComponents<UITexture>();
            if (textures != null)
            {
                for (int i = 0; i < textures.Length; i++)
                {
                    if (textures[i].shader.name.Contains("Color"))
                    {
                        textures[i].shader = Shader.Find(textures[i].shader.name.Replace("Color", "Grayscale"));
                    }
                }
            }

            // Depth-first recursion over every child, sharing the same map.
            for (int i = 0; i < obj.childCount; i++)
            {
                _SetGrayscaleAtals(obj.GetChild(i), mapAtlas);
            }
        }

        private void _ClearGrayscaleAtals(Transform obj, Dictionary<string, UIAtlas> mapAtlas)
        {
            // UISprite
            UISprite[] sprites = obj.GetComponents<UISprite>();
            if (sprites != null)
            {
                for (int i = 0; i < sprites.Length; i++)
                {
                    string atlasName = sprites[i].atlas.name;

                    if (atlasName.EndsWith("(GRAY)"))
                    {
                        // Removes the six-character "(GRAY)" suffix, so "Main(GRAY)" becomes
                        // "Main". The original is restored only if that name is in the map.
                        atlasName = atlasName.Substring(0, atlasName.Length - 6);
                        if (mapAtlas.ContainsKey(atlasName))
                        {
                            sprites[i].atlas = mapAtlas[atlasName];
                        }
                    }
                }
            }

            // UI2DSprite
            UI2DSprite[] sprites2D = obj.GetComponents<UI2DSprite>();
            if (sprites2D != null)
            {
                for (int i = 0; i < sprites2D.Length; i++)
                {
                    if (sprites2D[i].shader.name.Contains("Grayscale"))
                    {
                        sprites2D[i].shader = Shader.Find(sprites2D[i].shader.name.Replace("Grayscale", "Color"));
                    }
                }
            }

            // UITexture
            UITexture[] textures = obj.GetComponents<UITexture>();
            if (textures != null)
            {
                for (int i = 0; i < textures.Length; i++)
                {
                    if (textures[i].shader.name.Contains("Grayscale"))
                    {
                        textures[i].shader = Shader.Find(textures[i].shader.name.Replace("Grayscale", "Color"));
                    }
                }
            }

            for (int i = 0; i < obj.childCount; i++)
            {
                _ClearGrayscaleAtals(obj.GetChild(i), mapAtlas);
            }
        }

        /// <summary>
        /// Returns true at the first gray atlas or grayscale shader found anywhere in the subtree,
        /// checking this node before its children.
        /// </summary>
        private bool _GraysacleAtlasExists(Transform obj)
        {
            // UISprite
            UISprite[] sprites = obj.GetComponents<UISprite>();
            if (sprites != null)
            {
                for (int i = 0; i < sprites.Length; i++)
                {
                    string atlasName = sprites[i].atlas.name;

                    if (atlasName.EndsWith("(GRAY)"))
                    {
                        return true;
                    }
                }
            }

            // UI2DSprite
            UI2DSprite[] sprites2D = obj.GetComponents<UI2DSprite>();
            if (sprites2D != null)
            {
                for (int i = 0; i < sprites2D.Length; i++)
                {
                    if (sprites2D[i].shader.name.Contains("Grayscale"))
                    {
                        return true;
                    }
                }
            }

            // UITexture
            UITexture[] textures = obj.GetComponents<UITexture>();
            if (textures != null)
            {
                for (int i = 0; i < textures.Length; i++)
                {
                    if (textures[i].shader.name.Contains("Grayscale"))
                    {
                        return true;
                    }
                }
            }

            for (int i = 0; i < obj.childCount; i++)
            {
                if (_GraysacleAtlasExists(obj.GetChild(i)))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
