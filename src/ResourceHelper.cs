/*
 * Static helpers for loading Unity resources and tearing objects down. IsResourceAvailable
 * remembers paths that loaded once. LoadInstance and AddResourceChild load and instantiate a
 * resource, the second under an NGUI parent. FindOrCreateSingleton finds or creates a persistent
 * component. DestroyObject and DestroyAndClear dispose and destroy a value; the dialogs here use
 * DestroyAndClear to release their fields and null them.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Container class for resource and object utility functions.
/// </summary>
public static class ResourceHelper
{
    /// <summary>
    /// When this is set, FindOrCreateSingleton works only if the main thread id equals it; when
    /// unset, there is no check.
    /// </summary>
    public static Nullable<Int32> CachedSceneId;

    private static HashSet<String> __loadedResources = new HashSet<String>();

    public static Boolean IsResourceAvailable(String path)
    {
        Boolean available = true;
        // The set is read once outside the lock for speed, and again inside the lock so two
        // threads do not both load. Only successful loads are cached, so a missing path is loaded
        // again on every call, and an exception counts as unavailable.
        if (!__loadedResources.Contains(path))
        {
            lock (__loadedResources)
            {
                if (!__loadedResources.Contains(path))
                {
                    try
                    {
                        UnityEngine.Object resource = UnityEngine.Resources.Load(path);
                        if (resource != null)
                        {
                            __loadedResources.Add(path);
                        }
                        else
                        {
                            available = false;
                        }
                    }
                    catch
                    {
                        available = false;
                    }
                }
            }
        }
        return (available);
    }

    public static UnityEngine.GameObject LoadInstance(String path)
    {
        UnityEngine.GameObject instance = null;
        // Returns null when nothing loads at the path or the resource is not a GameObject.
        UnityEngine.Object resource = UnityEngine.Resources.Load(path);
        if (resource != null)
        {
            instance = UnityEngine.Object.Instantiate(resource) as UnityEngine.GameObject;
        }
        return (instance);
    }

    public static UnityEngine.GameObject AddResourceChild(String path, UnityEngine.GameObject parent)
    {
        UnityEngine.GameObject child = null;
        UnityEngine.Object resource = UnityEngine.Resources.Load(path);
        if (resource != null)
        {
            child = NGUITools.AddChild(parent, resource as UnityEngine.GameObject);
            // The new child's anchors update on enable.
            WidgetLayoutHelper.SetAnchorUpdateMode(child, UIRect.AnchorUpdate.OnEnable);
        }
        return (child);
    }

    public static T AddResourceChild<T>(String path, UnityEngine.GameObject parent) where T : class
    {
        // The path must load, because GetComponent is called on the result of AddResourceChild
        // directly.
        return (AddResourceChild(path, parent).GetComponent(typeof(T)) as T);
    }

    public static T FindOrCreateSingleton<T>() where T : UnityEngine.MonoBehaviour
    {
        T instance = null;
        // On a thread that does not match, the search is skipped and null is returned.
        if (!CachedSceneId.HasValue || AppEnvironment.GetMainThreadId() == CachedSceneId.Value)
        {
            try
            {
                instance = UnityEngine.Object.FindObjectOfType(typeof(T)) as T;
                // When no instance exists, a GameObject named after the type is created, kept
                // across scene loads, and given the component.
                if (object.Equals(instance, null))
                {
                    UnityEngine.GameObject holder = new UnityEngine.GameObject(typeof(T).FullName);
                    UnityEngine.Object.DontDestroyOnLoad(holder);
                    instance = holder.AddComponent<T>();
                }
            }
            catch (Exception ex)
            {
                // An ArgumentException whose text contains the looked-up string returns the
                // instance quietly, and that instance may be null. Any other exception is logged
                // and thrown again.
                if (ex is ArgumentException && ex.ToString().Contains(StringTable.Get(-474620976)))
                {
                    return (instance);
                }
                UnityEngine.Debug.LogError(String.Format(StringTable.Get(-474621000), ex.ToString(), ex.StackTrace));
                throw ex;
            }
        }
        return (instance);
    }

    public static void DestroyObject<T>(T value)
    {
        if (!object.Equals(value, null))
        {
            // The value is disposed first and then destroyed when it is a GameObject or a
            // Texture2D; textures pass true, which lets asset objects be destroyed.
            IDisposable disposable = value as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }
            if (value is UnityEngine.GameObject)
            {
                UnityEngine.Object.DestroyImmediate(value as UnityEngine.GameObject);
            }
            if (value is UnityEngine.Texture2D)
            {
                UnityEngine.Object.DestroyImmediate(value as UnityEngine.Texture2D, true);
            }
        }
    }

    public static void DestroyAndClear<T>(ref T value)
    {
        DestroyObject<T>(value);
        // The reference is reset to its default value, so the caller's field is null afterwards.
        value = default(T);
    }

    public static T[] CloneArray<T>(T[] source)
    {
        // A shallow copy; a null source throws.
        T[] copy = new T[source.Length];
        Array.Copy(source, copy, source.Length);
        return (copy);
    }

    public static T CloneValue<T>(this T value)
    {
        T copy = default(T);
        // A value that does not implement ICloneable gives default(T), which is null for reference
        // types.
        if (value is ICloneable)
        {
            copy = (T)((ICloneable)value).Clone();
        }
        return (copy);
    }
}
