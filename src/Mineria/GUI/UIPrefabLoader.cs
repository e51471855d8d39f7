/*
 * Builds one child object from a string assigned to Prefab and lays it out. The string's optional
 * query part (x, y, w, h) is parsed into offset and size overrides and stripped off, and the rest
 * picks the source: a http or https address becomes a downloaded texture cached on disk, NGUI# and
 * Unity# prefixes select atlas sprites, and anything else is loaded as a resource. IsUIObject
 * switches between NGUI widgets and world-space objects. Every created object goes through
 * _reposition, and downloaded textures run it again once the image arrives.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Diagnostics;
using Debug=UnityEngine.Debug;
using Mineria.Utils;

namespace Mineria.GUI
{
    /// <summary>
    /// User Interface prefab loader.
    /// </summary>
    public class UIPrefabLoader:MonoBehaviour
    {
        /// <summary>
        /// Resource names of the placeholder objects instantiated for downloaded textures, NGUI
        /// atlas sprites and Unity sprites; each placeholder must carry the component its branch
        /// reads (UITexture, UISprite or UI2DSprite).
        /// </summary>
        static public string DefaultTexture="DownloadIcon";
        static public string DefaultNGUISprite="DownloadIcon_Sprite";
        static public string DefaultUnitySprite="DownloadIcon_Unity";

        /// <summary>
        /// Texture this loader created from downloaded bytes; it is destroyed when a new one
        /// replaces it, when Prefab changes and in OnDestroy.
        /// </summary>
        private Texture2D _tex;

        private GameObject _go;
        public GameObject LoadedObject
        {
            get
            {
                return _go;
            }
        }

        /// <summary>
        /// True builds NGUI widgets under this object; false builds a plain or SpriteRenderer
        /// object and parents it to this transform.
        /// </summary>
        public bool IsUIObject=true;
        public Vector3 Offset;
        public Vector3 Rotation;
        public Vector3 Scale;
        public int Depth;
        /// <summary>
        /// When both Width and Height are nonzero they set the widget size and Scale is not
        /// applied; if either is zero, Scale is applied and the size comes from the texture or the
        /// prefab.
        /// </summary>
        public int Width;
        public int Height;

        /// <summary>
        /// When false, a widget sized from its downloaded texture has its scale reset to one.
        /// </summary>
        public bool PreserveScaleForDownloadedTexture=false;

        /// <summary>
        /// If set, _reposition anchors all four widget edges to this transform, with Left, Right,
        /// Bottom and Top as pixel offsets.
        /// </summary>
        public Transform AnchorTarget;
        public int Left;
        public int Right;
        public int Bottom;
        public int Top;

        private string _prefab;
        private struct SizeParam
        {
            public int X;
            public int Y;
            public int Width;
            public int Height;
            public UIWidget.AspectRatioSource? AspectRatio;
        }
        /// <summary>
        /// Offset and size overrides parsed from the query part of the last Prefab value; zero or
        /// null means no override.
        /// </summary>
        private SizeParam _sizeParam;
        /// <summary>
        /// Returns url without its query and fills ret from the query's key=value pairs. For
        /// "icon.png?w=64&amp;h=32&amp;x=5" it returns "icon.png" with Width 64, Height 32 and X 5.
        /// Pairs without exactly one '=', with an empty side, an unknown key or a non-integer value
        /// are skipped.
        /// </summary>
        private string _parseSizeParam(string url,out SizeParam ret)
        {
            var comp=StringComparison.CurrentCultureIgnoreCase;
            ret=new SizeParam(){X=0,Y=0,Width=0,Height=0,AspectRatio=null};

            if(string.IsNullOrEmpty(url) == false)
            {
                var options=url.IndexOf("?",comp);
                if(options>=0)
                {
                    var lstOptions=url.Substring(options+1).Split('&');
                    if(lstOptions!=null)
                    {
                        for(int i=0;i<lstOptions.Length;++i)
                        {
                            var kvp=lstOptions[i].Split('=');
                            if(kvp!=null && kvp.Length==2 && string.IsNullOrEmpty(kvp[0])==false && string.IsNullOrEmpty(kvp[1])==false)
                            {
                                switch(kvp[0].ToLowerInvariant())
                                {
                                    case "x":
                                    {
                                        int x=0;
                                        if(int.TryParse(kvp[1],out x))
                                        {
                                            ret.X=x;
                                        }
                                        break;
                                    }
                                    case "y":
                                    {
                                        int y=0;
                                        if(int.TryParse(kvp[1],out y))
                                        {
                                            ret.Y=y;
                                        }
                                        break;
                                    }
                                    case "h":
                                    {
                                        int height=0;
                                        if(int.TryParse(kvp[1],out height))
                                        {
                                            ret.Height=height;

                                            // The aspect rule follows which size keys were given:
                                            // h alone gives BasedOnHeight, w alone BasedOnWidth,
                                            // and both together Free.
                                            if(ret.AspectRatio==null)
                                            {
                                                ret.AspectRatio=UIWidget.AspectRatioSource.BasedOnHeight;
                                            }
                                            else if(ret.AspectRatio==UIWidget.AspectRatioSource.BasedOnWidth)
                                            {
                                                ret.AspectRatio=UIWidget.AspectRatioSource.Free;
                                            }
                                        }
                                        break;
                                    }
                                    case "w":
                                    {
                                        int width=0;
                                        if(int.TryParse(kvp[1],out width))
                                        {
                                            ret.Width=width;
                                            
                                            if(ret.AspectRatio==null)
                                            {
                                                ret.AspectRatio=UIWidget.AspectRatioSource.BasedOnWidth;
                                            }
                                            else if(ret.AspectRatio==UIWidget.AspectRatioSource.BasedOnHeight)
                                            {
                                                ret.AspectRatio=UIWidget.AspectRatioSource.Free;
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    url=url.Substring(0,options);
                }
            }

            return url;
        }

        public string Prefab
        {
            get
            {
                return _prefab;
            }
            set
            {
                if(_prefab!=value)
                {
                    _prefab=_parseSizeParam(value,out _sizeParam);
                    // The previous object and owned texture are destroyed before anything new is
                    // built, so an empty value simply clears the loader.
                    ResourceHelper.DestroyAndClear(ref _go);
                    ResourceHelper.DestroyAndClear(ref _tex);
                    if(!string.IsNullOrEmpty(_prefab))
                    {
                        var comp=StringComparison.CurrentCultureIgnoreCase;

                        if(IsUIObject)
                        {
                            if(_prefab.StartsWith("http://",comp) || _prefab.StartsWith("https://",comp))
                            {
                                UITexture ut=null;
                                _go=ResourceHelper.AddResourceChild(DefaultTexture,base.gameObject);
                                ut=_go.GetComponent<UITexture>();
                                // Each downloaded image gets its own new Unlit/Texture material on
                                // the placeholder.
                                ut.material=new Material(Shader.Find("Unlit/Texture"));
                                
                                // The disk cache is tried first; a cache miss throws, and the
                                // catch starts the download instead, which writes the cache and
                                // then reads it back through the same method.
                                try
                                {
                                    _LoadImageFromCache((tex)=>{_UpdateUITexture(ut,tex);});
                                }
                                catch
                                {
                                    UpdateManager.BeginCoroutine(_downloadTexture(_prefab,(tex)=>{_UpdateUITexture(ut,tex);}));
                                }
                            }
                            else if(_prefab.StartsWith("NGUI#",comp))
                            {
                                var strName=_prefab.Substring(8);
                                _go=ResourceHelper.AddResourceChild(DefaultNGUISprite,base.gameObject);
                                var us=_go.GetComponent<UISprite>();
                                // If the atlas lacks the sprite, the placeholder keeps its own
                                // sprite and size.
                                if(us.atlas!=null && us.atlas.GetSprite(strName)!=null)
                                {
                                    us.spriteName=strName;
                                    us.width=us.atlas.GetSprite(strName).width;
                                    us.height=us.atlas.GetSprite(strName).height;
                                    // The query sizes choose the aspect rule; without w or h the
                                    // widget keeps its aspect based on height.
                                    us.keepAspectRatio=_sizeParam.AspectRatio.HasValue?_sizeParam.AspectRatio.Value:UIWidget.AspectRatioSource.BasedOnHeight;
                                }
                            }
                            else if(_prefab.StartsWith("Unity#",comp))
                            {
                                var strName=_prefab.Substring(9);
                                _go=ResourceHelper.AddResourceChild(DefaultUnitySprite,base.gameObject);
                                var sp=AtlasSwitcher.Instance.GetSpriteByName(strName);
                                // A sprite name that is not found leaves the placeholder
                                // unchanged.
                                if(sp!=null)
                                {
                                    var us=_go.GetComponent<UI2DSprite>();
                                    us.sprite2D=sp;
                                    us.width=(int)sp.rect.width;
                                    us.height=(int)sp.rect.height;
                                    us.keepAspectRatio=_sizeParam.AspectRatio.HasValue?_sizeParam.AspectRatio.Value:UIWidget.AspectRatioSource.BasedOnHeight;
                                }
                            }
                            else
                            {
                                _go=ResourceHelper.AddResourceChild(_prefab,base.gameObject);
                            }
                        }
                        else
                        {
                            if(_prefab.StartsWith("http://",comp) || _prefab.StartsWith("https://",comp))
                            {
                                // World-space downloads get a bare object whose SpriteRenderer
                                // receives the sprite once the image loads.
                                _go=new GameObject();
                                _go.name="Texture";

                                var sr=_go.AddComponent<SpriteRenderer>();
                                
                                try
                                {
                                    _LoadImageFromCache((tex)=>{_UpdateSpriteRenderer(sr,tex);});
                                }
                                catch
                                {
                                    UpdateManager.BeginCoroutine(_downloadTexture(_prefab,(tex)=>{_UpdateSpriteRenderer(sr,tex);}));
                                }
                            }
                            else
                            {
                                _go=ResourceHelper.LoadInstance(_prefab);
                            }

                            if(_go!=null)
                            {
                                // Parented here so it moves with the loader; _reposition then sets
                                // its local position, rotation and scale.
                                _go.transform.parent=this.transform;
                            }
                        }

                        // Runs at once even for downloads, placing the placeholder before the
                        // texture arrives; the texture callbacks run it again.
                        _reposition(_go);
                    }

                    // Clearing the stored value when nothing was created means assigning the same
                    // string again retries instead of being ignored.
                    if(_go==null)
                    {
                        //file missing or some other problem
                        _prefab=null;
                    }
                }
            }
        }

        /// <summary>
        /// Clone this instance.
        /// </summary>
        public UIPrefabLoader Clone()
        {
            return Clone(base.gameObject);
        }

        /// <summary>
        /// Adds a new loader to go and copies layout settings only; Prefab and
        /// PreserveScaleForDownloadedTexture are not copied, so the caller sets Prefab afterwards
        /// to build the content.
        /// </summary>
        public UIPrefabLoader Clone(GameObject go)
        {
            var ret=go.AddComponent<UIPrefabLoader>();            
            ret.Offset=this.Offset;
            ret.Rotation=this.Rotation;
            ret.Scale=this.Scale;
            ret.Depth=this.Depth;
            ret.Width=this.Width;
            ret.Height=this.Height;
            ret.IsUIObject=this.IsUIObject;
            ret.AnchorTarget=this.AnchorTarget;
            ret.Left=this.Left;
            ret.Right=this.Right;
            ret.Bottom=this.Bottom;
            ret.Top=this.Top;
            return ret;
        }

        /// <summary>
        /// This function is called when the MonoBehaviour will be destroyed.
        /// </summary>
        void OnDestroy()
        {
            ResourceHelper.DestroyAndClear(ref _tex);
        }

        /// <summary>
        /// Takes ownership of the downloaded texture, freeing the previous one, and sizes the
        /// widget to it with MakePixelPerfect before the aspect and layout overrides apply.
        /// </summary>
        private void _UpdateUITexture(UITexture ut,Texture2D tex)
        {
            ResourceHelper.DestroyAndClear(ref _tex);
            _tex=tex;
            ut.mainTexture=tex;
            ut.MakePixelPerfect();

            if(_sizeParam.AspectRatio!=null)
            {
                var uiw=ut.GetComponent<UIWidget>();
                if(uiw!=null)
                {
                    uiw.keepAspectRatio=_sizeParam.AspectRatio.Value;
                }
            }

            _reposition(ut.gameObject);
        }
        
        private void _UpdateSpriteRenderer(SpriteRenderer sr,Texture2D tex)
        {
            ResourceHelper.DestroyAndClear(ref _tex);
            _tex=tex;
            // Uses the whole texture with a centred pivot at 128 pixels per unit, so a 256 by 128
            // texture covers 2 by 1 world units.
            sr.sprite=Sprite.Create(tex,new Rect(0,0,tex.width,tex.height),new Vector2(.5f,.5f),128.0f);
            _reposition(sr.gameObject);
        }

        private void _reposition(GameObject go)
        {
            if(go!=null)
            {
                // Query offsets add to Offset: Offset (10,0,0) with ?x=5&y=-3 gives local position
                // (15,-3,0).
                go.transform.localPosition=Offset+new Vector3(_sizeParam.X,_sizeParam.Y,0.0f);
                go.transform.localRotation=Quaternion.Euler(Rotation.x,Rotation.y,Rotation.z);
                if(Width==0 || Height==0)
                {
                    go.transform.localScale=Scale;
                }

                var ready=go.GetComponent<UIWidget>();
                if(ready!=null)
                {
                    // Size precedence: explicit Width and Height first, otherwise the texture's
                    // size; query w and h then override each dimension on its own.
                    if(Width!=0 && Height!=0)
                    {
                        ready.width=Width;
                        ready.height=Height;
                    }
                    else
                    {
                        var ut=go.GetComponent<UITexture>();
                        if(ut!=null && ut.mainTexture!=null && ut.mainTexture.width!=0 && ut.mainTexture.height!=0)
                        {
                            ready.width=ut.mainTexture.width;
                            ready.height=ut.mainTexture.height;
                            if(PreserveScaleForDownloadedTexture==false)
                            {
                                go.transform.localScale=Vector3.one;
                            }
                        }
                    }
                    ready.depth=Depth;

                    if(_sizeParam.Width>0)
                    {
                        ready.width=_sizeParam.Width;
                    }

                    if(_sizeParam.Height>0)
                    {
                        ready.height=_sizeParam.Height;
                    }

                    if(AnchorTarget!=null)
                    {
                        ready.topAnchor.target=AnchorTarget;
                        ready.bottomAnchor.target=AnchorTarget;
                        ready.leftAnchor.target=AnchorTarget;
                        ready.rightAnchor.target=AnchorTarget;

                        // Relative 0 ties left and bottom to the target's left and bottom edges,
                        // relative 1 ties right and top to its right and top edges.
                        ready.leftAnchor.Set(0.0f,Left);
                        ready.rightAnchor.Set(1.0f,Right);
                        ready.bottomAnchor.Set(0.0f,Bottom);
                        ready.topAnchor.Set(1.0f,Top);
                    }

                    WidgetLayoutHelper.ResetAnchors(ready.gameObject);
                }
            }
        }

        /// <summary>
        /// Coroutine that waits frame by frame for the request, then stores the bytes in the cache
        /// under the escaped URL and hands them on through _LoadImageFromCache.
        /// </summary>
        private IEnumerator _downloadTexture(string url,Action<Texture2D> doneHandler)
        {
            WWW www=new WWW(url);

            while(!www.isDone)
            {
                yield return null;
            }

            try
            {
                // The check of this fails once the loader has been destroyed; that case, a request
                // error and missing bytes all reach the throw and end as an info log, with no
                // callback.
                if(this && www.error==null && www.bytes!=null)
                {
                    //save it to cache
                    AppEnvironment.WriteCacheBytes(www.bytes,WWW.EscapeURL(www.url));
                    _LoadImageFromCache(doneHandler);

                    www.Dispose();
                }
                else
                {
                    throw new System.Exception(www.error);
                }
            }
            catch(System.Exception e)
            {
                DebugLog.LogInfo(string.Format("Invalid url '{0}':\n{1}",url,e.ToString()),new object[0]);
            }
            finally
            {
                ResourceHelper.DestroyAndClear(ref www);
            }
        }

        /// <summary>
        /// Reads the cached bytes for the current _prefab and calls doneHandler with a texture;
        /// with no handler it does nothing, and missing bytes throw so callers can fall back to
        /// downloading.
        /// </summary>
        private void _LoadImageFromCache(Action<Texture2D> doneHandler)
        {
            if(doneHandler!=null)
            {
                var bits=AppEnvironment.ReadCacheBytes(WWW.EscapeURL(_prefab));
                if(bits!=null)
                {
                    //load image
                    var tex=new Texture2D(4,4,TextureFormat.DXT5,false);
                    // LoadImage resizes the 4 by 4 texture to the image; if decoding into DXT5
                    // fails, a fresh ARGB32 texture is tried instead.
                    if(!tex.LoadImage(bits))
                    {
                        ResourceHelper.DestroyAndClear(ref tex);
                        tex=new Texture2D(4,4,TextureFormat.ARGB32,false);
                        tex.LoadImage(bits);
                    }

                    doneHandler(tex);
                }
                else
                {
                    throw new System.Exception("Missing image data");
                }
            }
        }
    }
}
