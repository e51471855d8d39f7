/*
 * Builds an emblem from three prefab loaders on one child object: shape, symbol and colour
 * overlay, stacked at z offsets 0, -0.05 and -0.1. SetStyle stores an Emblem, reloads the shape
 * and symbol, then tints every renderer under the loaded shape with the emblem colour. A null
 * emblem clears both prefabs. The colour loader is only configured here and is handed out through
 * GetOverlayLoader.
 */
using System;
using System.Collections.Generic;

using Object = UnityEngine.Object;

using Mineria.GUI;

public sealed class MarkerPrefabHost
{
    private Mineria.GUI.UIPrefabLoader mShapeLoader;
    private Mineria.GUI.UIPrefabLoader mSymbolLoader;
    private Mineria.GUI.UIPrefabLoader mColourLoader;
    private UnityEngine.GameObject mContainer;
    private Emblem mModel;

    public MarkerPrefabHost(UnityEngine.Transform parent)
    {
        // The child keeps an identity local transform, so it sits exactly at the parent.
        mContainer = new UnityEngine.GameObject();

        mContainer.transform.parent = parent;
        mContainer.transform.localPosition = UnityEngine.Vector3.zero;
        mContainer.transform.localRotation = UnityEngine.Quaternion.identity;
        mContainer.transform.localScale = UnityEngine.Vector3.one;

        mContainer.name = "BuildingMesh";
        mShapeLoader = mContainer.AddComponent<Mineria.GUI.UIPrefabLoader>();
        mSymbolLoader = mContainer.AddComponent<Mineria.GUI.UIPrefabLoader>();
        mColourLoader = mContainer.AddComponent<Mineria.GUI.UIPrefabLoader>();

        mShapeLoader.Offset = UnityEngine.Vector3.zero;
        mShapeLoader.Rotation = UnityEngine.Vector3.zero;
        mShapeLoader.Scale = UnityEngine.Vector3.one;
        mShapeLoader.IsUIObject = false;;

        // Each layer is set slightly apart along z so the symbol and overlay do not share the
        // shape's depth.
        mSymbolLoader.Offset = new UnityEngine.Vector3(0.0f, 0.0f, -0.05f);
        mSymbolLoader.Rotation = UnityEngine.Vector3.zero;
        mSymbolLoader.Scale = UnityEngine.Vector3.one;
        mSymbolLoader.IsUIObject = false;;

        mColourLoader.Offset = new UnityEngine.Vector3(0.0f, 0.0f, -0.1f);
        mColourLoader.Rotation = UnityEngine.Vector3.zero;
        mColourLoader.Scale = UnityEngine.Vector3.one;
        mColourLoader.IsUIObject = false;;
    }

    public UnityEngine.GameObject GetRootObject()
    {
        return mContainer;
    }

    public Emblem GetStyle()
    {
        return mModel;
    }

    public void SetStyle(Emblem model)
    {
        mModel = model;
        this.UpdateLoaders();
    }

    public Mineria.GUI.UIPrefabLoader GetOverlayLoader()
    {
        return mColourLoader;
    }

    private string TryReplaceShapeResource(string name)
    {
        // A name starting with Shape has every Shape replaced, so ShapeRound becomes PrefabRound.
        // Null and other names pass through unchanged.
        if ( name != null && name.StartsWith( "Shape" ) )
        {
            return name.Replace( "Shape", "Prefab" );
        }
        else
        {
            return name;
        }
    }

    private void UpdateLoaders()
    {
        if (mModel != null)
        {
            // Symbol
            mSymbolLoader.Prefab = TryReplaceShapeResource( mModel.Symbol );

            // Shape
            mShapeLoader.Prefab = TryReplaceShapeResource( mModel.Shape );

            // Color
            System.Collections.Generic.List<UnityEngine.Renderer> components = MineriaExtensions.GetAllComponents<UnityEngine.Renderer>(mShapeLoader.LoadedObject);
            // Sprite renderers are tinted directly, and other renderers through Renderer.material,
            // which gives each one its own material instance.
            for (int i = 0; i < components.Count; ++i)
            {
                if (components[i] is UnityEngine.SpriteRenderer)
                {
                    (components[i] as UnityEngine.SpriteRenderer).color = mModel.Color;
                }
                else
                {
                    components[i].material.color = mModel.Color;
                }
            }
        }
        else
        {
            // Only shape and symbol are cleared; the colour loader keeps its prefab.
            mSymbolLoader.Prefab = null;
            mShapeLoader.Prefab = null;
        }
    }
}
