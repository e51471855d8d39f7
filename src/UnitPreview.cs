/*
 * Renders one unit model off screen into a RenderTexture for use in UI. Each preview takes an
 * exclusive layer from a shared pool of ten and points its own camera only at that layer, so
 * previews don't see each other. The layer is returned to the pool on dispose. With the pool empty
 * nothing is built and GetPreviewTexture returns null.
 */
using System;
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;

public sealed class UnitPreview : DisposableObject
{
    private RenderTexture _texture;
    private Camera _renderCamera;
    private GameObject _replica;
    private GameObject _renderObject;
    private string _layer = null;
    
    public UnitPreview(MapObjectData info, int width, int height)
    {
        _layer = GetLayer();
        if(!string.IsNullOrEmpty(_layer))
        {
            _renderObject = ResourceHelper.LoadInstance(StringTable.Get(-474634532));
            _renderCamera = _renderObject.GetChild<Camera>(StringTable.Get(-474626954));
            // Aspect follows the texture, e.g. 256 × 128 gives 2.0; the texture has a 16-bit depth
            // buffer.
            _renderCamera.aspect = (float)width / (float)height;
            _texture = new RenderTexture(width, height, 16);
            _renderCamera.targetTexture = _texture;
            _renderCamera.cullingMask = 1 << LayerMask.NameToLayer(_layer);
            // Footprint values 8 and 6 use size 0.8, 4 uses 0.6, and any other value keeps the
            // prefab camera's size.
            switch (info.Footprint.Price)
            {
                case 8:
                    _renderCamera.orthographicSize = 0.8f;
                    break;
                case 6:
                    _renderCamera.orthographicSize = 0.8f;
                    break;
                case 4:
                    _renderCamera.orthographicSize = 0.6f;
                    break;
            }
            _replica = ResourceHelper.LoadInstance(info.Stats.PrefabForCurrentVersion);
            _replica.transform.parent = _renderObject.transform;
            // The model is shifted down one tile from its prefab position, then moved with all its
            // children onto the preview layer so the camera sees it.
            _replica.transform.localPosition -= new Vector3(0f, ScreenGeometry.tileSize, 0f);
            _replica.SetLayerRecursively(LayerMask.NameToLayer(_layer));
        }
    }
    
    private static readonly System.Collections.Generic.List<string> Layers =new System.Collections.Generic.List<string>(new string[] 
    {
        StringTable.Get(-474634561),
        StringTable.Get(-474634612),
        StringTable.Get(-474634595),
        StringTable.Get(-474634398),
        StringTable.Get(-474634381),
        StringTable.Get(-474634432),
        StringTable.Get(-474634415),
        StringTable.Get(-474634458),
        StringTable.Get(-474634441),
        StringTable.Get(-474634492)
    });
    
    private static string GetLayer()
    {
        string result = null;
        // The lock guards the shared pool; layers are taken from the front and returned at the
        // end.
        lock (Layers)
        {
            if (Layers.Count > 0)
            {
                result = Layers[0];
                Layers.RemoveAt(0);
            }
        }
        return result;
    }
    
    private static void ReleaseLayer(string layer)
    {
        lock (Layers)
        {
            // Duplicate returns are ignored, so a layer is never pooled twice.
            if (!Layers.Contains(layer))
            {
                Layers.Add(layer);
            }
        }
    }
    
    public RenderTexture GetPreviewTexture()
    {
        return _texture;
    }
    
    protected override void _DisposeInternal()
    {
        ResourceHelper.DestroyAndClear(ref _renderObject);
        ResourceHelper.DestroyAndClear(ref _replica);
        if (!string.IsNullOrEmpty(_layer))
        {
            UnitPreview.ReleaseLayer(_layer);
            _layer = null;
        }
        if (null != _texture)
        {
            // The RenderTexture is not part of the object hierarchy, so it needs its own Destroy.
            UnityEngine.Object.Destroy(_texture);
            _texture = null;
        }
    }
}
