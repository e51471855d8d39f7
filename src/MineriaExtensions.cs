/*
 * Static extension methods for Unity objects and plain values: depth-first searches of Transform
 * hierarchies by name, slash-separated path or tag, NGUI widget helpers, geometry and angle
 * helpers, colour and hex conversion, and string and integer formatting. The GameObject and
 * MonoBehaviour overloads forward to the Transform versions and then return the found object or
 * one of its components. Path lookups split a path into segments and find each segment depth-first
 * beneath the previous match. Several formats and suffixes come from StringTable rather than
 * literals. The only shared state is the read-only Roman numeral table.
 */
using Mineria.GUI;
using Mineria.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

public static class MineriaExtensions
{
    /// <summary>
    /// Ordered from largest to smallest, including the subtractive pairs (900, 400, 90, 9, 4), so a
    /// greedy walk yields canonical numerals. Reordering breaks ToRomanString. Held in a nested
    /// class so the numerals are read only when first needed, not whenever an extension is used.
    /// </summary>
    private static class RomanNumbers
    {
        public static readonly KeyValuePair<int, string>[] s_rgRomanNumbers = new KeyValuePair<int, string>[]
        {
            new KeyValuePair<int, string>(1000, StringTable.Get(-474620862)),
            new KeyValuePair<int, string>(900, StringTable.Get(-474620838)),
            new KeyValuePair<int, string>(500, StringTable.Get(-474620845)),
            new KeyValuePair<int, string>(400, StringTable.Get(-474620885)),
            new KeyValuePair<int, string>(100, StringTable.Get(-474620896)),
            new KeyValuePair<int, string>(90, StringTable.Get(-474620872)),
            new KeyValuePair<int, string>(50, StringTable.Get(-474620879)),
            new KeyValuePair<int, string>(40, StringTable.Get(-474620919)),
            new KeyValuePair<int, string>(10, StringTable.Get(-474620922)),
            new KeyValuePair<int, string>(9, StringTable.Get(-474620898)),
            new KeyValuePair<int, string>(5, StringTable.Get(-474620905)),
            new KeyValuePair<int, string>(4, StringTable.Get(-474620689)),
            new KeyValuePair<int, string>(1, StringTable.Get(-474620700))
        };
    }

    /// <summary>
    /// Depth-first test of whether target is source itself or any descendant of it; the loop
    /// condition stops visiting siblings as soon as a match is found.
    /// </summary>
    public static bool Contains(this Transform source, Transform target)
    {
        bool fFound = source == target;
        for (int i = 0; i < source.childCount && !fFound; i++)
        {
            fFound |= Contains(source.GetChild(i), target);
        }
        return fFound;
    }

    public static bool Contains(this GameObject source, GameObject target)
    {
        return Contains(source.transform, target.transform);
    }

    /// <summary>
    /// Each path element is formatted with a StringTable format string and appended in order, with
    /// nothing added between elements.
    /// </summary>
    public static string GameObjectPathToString(string[] rgPath)
    {
        StringBuilder builder = new StringBuilder();
        for (int i = 0; i < rgPath.Length; i++)
        {
            builder.AppendFormat(StringTable.Get(-474620676), rgPath[i]);
        }
        return builder.ToString();
    }

    /// <summary>
    /// Splits on '/' with no trimming, so "A//B" yields an empty middle segment, and a path with no
    /// slash yields one segment.
    /// </summary>
    public static string[] StringToGameObjectPath(string path)
    {
        return path.Split(new char[] { '/' });
    }

    /// <summary>
    /// The names run from the scene root down to target, because the recursion reaches the root
    /// before any name is added.
    /// </summary>
    public static string[] GetGameObjectPath(this Transform target)
    {
        List<string> rgPath = new List<string>();
        _GetGameObjectPath(target, rgPath);
        return rgPath.ToArray();
    }

    public static string[] GetGameObjectPath(this MonoBehaviour target)
    {
        return GetGameObjectPath(target.transform);
    }

    public static string[] GetGameObjectPath(this GameObject target)
    {
        return GetGameObjectPath(target.transform);
    }

    /// <summary>
    /// Recurses up to the root first and adds on the way back, so a Root/Panel/Button chain gives
    /// ["Root", "Panel", "Button"].
    /// </summary>
    private static void _GetGameObjectPath(Transform target, List<string> rgPath)
    {
        if (target.parent != null)
        {
            _GetGameObjectPath(target.parent, rgPath);
        }
        rgPath.Add(target.name);
    }

    /// <summary>
    /// Sets the layer on target and on every descendant, visiting children depth-first.
    /// </summary>
    public static void SetLayerRecursively(this GameObject target, int layer)
    {
        target.layer = layer;
        for (int i = 0; i < target.transform.childCount; i++)
        {
            SetLayerRecursively(target.transform.GetChild(i).gameObject, layer);
        }
    }

    public static Transform FindChildByName(this Transform target, string[] rgNames)
    {
        // Joining with '/' and splitting again lets an element such as "A/B" count as two path
        // levels, then the search starts at segment 0.
        return FindChildByName(target, StringToGameObjectPath(string.Join("/", rgNames)), 0);
    }

    /// <summary>
    /// Finds segment index depth-first under target, which may be target itself, then searches for
    /// the next segment under that match. Segments need not be direct children: for "Panel/Label",
    /// the first "Panel" found anywhere below is searched for the first "Label" below it. The
    /// result is null as soon as any segment is missing.
    /// </summary>
    public static Transform FindChildByName(this Transform target, string[] rgNames, int index)
    {
        Transform child = FindChildByName(target, rgNames[index]);
        if (child != null && index + 1 < rgNames.Length)
        {
            child = FindChildByName(child, rgNames, index + 1);
        }
        return child;
    }

    public static GameObject FindChildByName(this MonoBehaviour target, string[] rgName)
    {
        return FindChildByName(target.gameObject, rgName);
    }

    public static GameObject FindChildByName(this GameObject target, string[] rgName)
    {
        GameObject result = null;
        Transform child = FindChildByName(target.transform, rgName);
        if (child != null)
        {
            result = child.gameObject;
        }
        return result;
    }

    /// <summary>
    /// Collects components of type T from the GetComponents call on target and then from the
    /// GetComponentsInChildren call, appending both results to one list.
    /// </summary>
    public static List<T> GetAllComponents<T>(this GameObject target) where T : Component
    {
        List<T> result = new List<T>();
        Component[] rgComponents = target.GetComponents(typeof(T));
        if (rgComponents != null)
        {
            for (int i = 0; i < rgComponents.Length; i++)
            {
                result.Add(rgComponents[i] as T);
            }
        }
        rgComponents = target.GetComponentsInChildren(typeof(T));
        if (rgComponents != null)
        {
            for (int i = 0; i < rgComponents.Length; i++)
            {
                result.Add(rgComponents[i] as T);
            }
        }
        return result;
    }

    public static List<T> GetAllComponents<T>(this MonoBehaviour target) where T : Component
    {
        return GetAllComponents<T>(target.gameObject);
    }

    public static T FindChildComponentByName<T>(this MonoBehaviour target, string[] rgName) where T : Component
    {
        return FindChildComponentByName<T>(target.gameObject, rgName);
    }

    /// <summary>
    /// Resolves the path first; if the child exists but lacks a T, GetComponent returns null, so
    /// the caller cannot tell a missing child from a missing component.
    /// </summary>
    public static T FindChildComponentByName<T>(this GameObject target, string[] rgName) where T : Component
    {
        T result = null;
        Transform child = FindChildByName(target.transform, rgName);
        if (child != null)
        {
            result = child.gameObject.GetComponent<T>();
        }
        return result;
    }

    /// <summary>
    /// Pre-order depth-first search by exact name: target itself is checked first, and the first
    /// match in child order wins over any deeper or later duplicates.
    /// </summary>
    public static Transform FindChildByName(this Transform target, string name)
    {
        if (target.name == name)
        {
            return target;
        }
        for (int i = 0; i < target.childCount; i++)
        {
            Transform child = FindChildByName(target.GetChild(i), name);
            if (child != null)
            {
                return child;
            }
        }
        return null;
    }

    /// <summary>
    /// Same pre-order search as the name lookup, but comparing the tag property with the given tag.
    /// </summary>
    public static Transform FindChildByTag(this Transform target, string tag)
    {
        if (target.tag == tag)
        {
            return target;
        }
        for (int i = 0; i < target.childCount; i++)
        {
            Transform child = FindChildByTag(target.GetChild(i), tag);
            if (child != null)
            {
                return child;
            }
        }
        return null;
    }

    public static GameObject FindChildByTag(this MonoBehaviour target, string tag)
    {
        return FindChildByTag(target.gameObject, tag);
    }

    public static GameObject FindChildByTag(this GameObject target, string tag)
    {
        GameObject result = null;
        Transform child = FindChildByTag(target.transform, tag);
        if (child != null)
        {
            result = child.gameObject;
        }
        return result;
    }

    public static T FindChildComponentByTag<T>(this MonoBehaviour target, string tag) where T : Component
    {
        return FindChildComponentByTag<T>(target.gameObject, tag);
    }

    public static T FindChildComponentByTag<T>(this GameObject target, string tag) where T : Component
    {
        T result = null;
        Transform child = FindChildByTag(target.transform, tag);
        if (child != null)
        {
            result = child.gameObject.GetComponent<T>();
        }
        return result;
    }

    public static GameObject FindChildByName(this MonoBehaviour target, string name)
    {
        return FindChildByName(target.gameObject, name);
    }

    /// <summary>
    /// The name is treated as a '/'-separated path, so "Panel/Label" finds Label beneath Panel, not
    /// an object named with a slash.
    /// </summary>
    public static GameObject FindChildByName(this GameObject target, string name)
    {
        GameObject result = null;
        Transform child = FindChildByName(target.transform, StringToGameObjectPath(name));
        if (child != null)
        {
            result = child.gameObject;
        }
        return result;
    }

    public static T FindChildComponentByName<T>(this MonoBehaviour target, string name) where T : Component
    {
        return FindChildComponentByName<T>(target.gameObject, name);
    }

    public static T FindChildComponentByName<T>(this GameObject target, string name) where T : Component
    {
        T result = null;
        Transform child = FindChildByName(target.transform, StringToGameObjectPath(name));
        if (child != null)
        {
            result = child.gameObject.GetComponent<T>();
        }
        return result;
    }

    public static GameObject GetChild(this GameObject target, string name)
    {
        return FindChildByName(target, name);
    }

    public static GameObject GetChild(this GameObject target, string[] rgName)
    {
        return FindChildByName(target, rgName);
    }

    /// <summary>
    /// Each argument is turned into a path segment with ToString, so GetChild("Slot", 3) searches
    /// for "Slot" and then "3" beneath it.
    /// </summary>
    public static GameObject GetChild(this GameObject target, params object[] rgParam)
    {
        string[] rgName = new string[rgParam.Length];
        for (int i = 0; i < rgParam.Length; i++)
        {
            rgName[i] = rgParam[i].ToString();
        }
        return GetChild(target, rgName);
    }

    public static GameObject GetChild(this MonoBehaviour target, params object[] rgParam)
    {
        return GetChild(target.gameObject, rgParam);
    }

    public static T GetChild<T>(this GameObject target, string name) where T : Component
    {
        return FindChildComponentByName<T>(target, name);
    }

    public static T GetChild<T>(this GameObject target, string[] rgName) where T : Component
    {
        return FindChildComponentByName<T>(target, rgName);
    }

    /// <summary>
    /// Builds the segments the same way as the GameObject overload and returns the T on the object
    /// that the path resolves to.
    /// </summary>
    public static T GetChild<T>(this GameObject target, params object[] rgParam) where T : Component
    {
        string[] rgName = new string[rgParam.Length];
        for (int i = 0; i < rgParam.Length; i++)
        {
            rgName[i] = rgParam[i].ToString();
        }
        return FindChildComponentByName<T>(target, rgName);
    }

    public static T GetChild<T>(this MonoBehaviour target, params object[] rgParam) where T : Component
    {
        return GetChild<T>(target.gameObject, rgParam);
    }

    public static UILabel GetLabel(this GameObject target, string name)
    {
        return GetChild<UILabel>(target, name);
    }

    public static UILabel GetLabel(this GameObject target, string[] rgName)
    {
        return GetChild<UILabel>(target, rgName);
    }

    public static UILabel GetLabel(this GameObject target, params object[] rgParam)
    {
        return GetChild<UILabel>(target, rgParam);
    }

    public static UISprite GetSprite(this GameObject target, string name)
    {
        return GetChild<UISprite>(target, name);
    }

    public static UISprite GetSprite(this GameObject target, string[] rgName)
    {
        return GetChild<UISprite>(target, rgName);
    }

    public static UISprite GetSprite(this GameObject target, params object[] rgParam)
    {
        return GetChild<UISprite>(target, rgParam);
    }

    public static void MakePixelPerfect(this GameObject target)
    {
        MakePixelPerfect(target.transform);
    }

    /// <summary>
    /// Calls MakePixelPerfect on the UISprite of target, if it has one, and on every descendant's
    /// UISprite.
    /// </summary>
    public static void MakePixelPerfect(this Transform target)
    {
        UISprite sprite = target.GetComponent<UISprite>();
        if (sprite != null)
        {
            sprite.MakePixelPerfect();
        }
        for (int i = 0; i < target.transform.childCount; i++)
        {
            MakePixelPerfect(target.transform.GetChild(i));
        }
    }

    /// <summary>
    /// Objects without a UIWidget are left unchanged.
    /// </summary>
    public static void SetWidgetSize(this GameObject target, int width, int height)
    {
        UIWidget widget = target.GetComponent<UIWidget>();
        if (widget != null)
        {
            widget.width = width;
            widget.height = height;
        }
    }

    /// <summary>
    /// The Unity bool conversion skips null and destroyed objects; the NGUI tween raises alpha to 1
    /// over 0.2 seconds.
    /// </summary>
    public static void FadeIn(this GameObject go)
    {
        if (go)
        {
            TweenAlpha.Begin(go, 0.2f, 1f);
        }
    }

    /// <summary>
    /// Same guard as FadeIn, tweening alpha down to 0 over 0.2 seconds.
    /// </summary>
    public static void FadeOut(this GameObject go)
    {
        if (go)
        {
            TweenAlpha.Begin(go, 0.2f, 0f);
        }
    }

    public static bool IsGrayscale(this GameObject go)
    {
        return AtlasSwitcher.GraysacleAtlasExists(go);
    }

    public static void Grayscale(this GameObject go, bool fGrayscal = true)
    {
        if (fGrayscal)
        {
            AtlasSwitcher.SetGrayscaleAtals(go);
        }
        else
        {
            AtlasSwitcher.ClearGrayscaleAtlas(go);
        }
    }

    public static bool IsGrayscaled(this UISprite sprite)
    {
        // A sprite counts as grayscale when its atlas name ends with a StringTable suffix.
        return sprite.atlas.name.EndsWith(StringTable.Get(-474616439));
    }

    /// <summary>
    /// Uses strict separation tests, so rectangles that only share an edge count as not
    /// overlapping.
    /// </summary>
    public static bool IsOverlapped(this Rect target, Rect other)
    {
        return !(target.xMax <= other.xMin || target.xMin >= other.xMax || target.yMax <= other.yMin || target.yMin >= other.yMax);
    }

    public static void RemoveComponents<T>(this GameObject target) where T : Component
    {
        T[] rgComponents = target.GetComponents<T>();
        foreach (T component in rgComponents)
        {
            // Unity's Destroy takes effect later in the frame, so the components are still
            // attached when this loop returns.
            UnityEngine.Object.Destroy(component);
        }
    }

    public static UIEventListener GetEventListener(this GameObject target)
    {
        // NGUI's UIEventListener.Get adds a listener component when the object has none.
        return UIEventListener.Get(target);
    }

    public static UIEventListener GetEventListener(this GameObject target, string name)
    {
        // The name is resolved as a '/'-separated path before the listener is fetched.
        return GetEventListener(FindChildByName(target, name));
    }

    /// <summary>
    /// The listener of the child at that path, e.g. GetEventListener("Slot", 3).
    /// </summary>
    public static UIEventListener GetEventListener(this GameObject target, params object[] rgParam)
    {
        return GetEventListener(GetChild(target, rgParam));
    }

    public static UIEventListener GetEventListener(this MonoBehaviour target)
    {
        return UIEventListener.Get(target.gameObject);
    }

    public static UIEventListener GetEventListener(this MonoBehaviour target, string name)
    {
        return GetEventListener(target.gameObject, name);
    }

    public static void EnableParticleEffect(this GameObject go)
    {
        // Each system is flagged to play on awake and started with its children.
        List<ParticleSystem> particles = GetAllComponents<ParticleSystem>(go);
        for (int i = 0; i < particles.Count; i++)
        {
            particles[i].playOnAwake = true;
            particles[i].Play(true);
        }

        List<TrailRenderer> trails = GetAllComponents<TrailRenderer>(go);
        for (int i = 0; i < trails.Count; i++)
        {
            UpdateManager.BeginInvoke(delegate { }, 0.2f);
        }
    }

    public static void DisableParticleEffect(this GameObject go)
    {
        // Stop and Clear with children, so no existing particles remain visible; trail renderers
        // are then switched off.
        List<ParticleSystem> particles = GetAllComponents<ParticleSystem>(go);
        for (int i = 0; i < particles.Count; i++)
        {
            particles[i].playOnAwake = false;
            particles[i].Stop(true);
            particles[i].Clear(true);
        }

        List<TrailRenderer> trails = GetAllComponents<TrailRenderer>(go);
        for (int i = 0; i < trails.Count; i++)
        {
            trails[i].enabled = false;
        }
    }

    /// <summary>
    /// Returns the first Renderer in pre-order depth-first order, checking go itself before its
    /// children and stopping once one is found.
    /// </summary>
    public static Renderer GetTopLevelRenderer(this GameObject go)
    {
        Renderer renderer = go.GetComponent<Renderer>();
        for (int i = 0; i < go.transform.childCount && renderer == null; i++)
        {
            renderer = GetTopLevelRenderer(go.transform.GetChild(i).gameObject);
        }
        return renderer;
    }

    /// <summary>
    /// Starts from the object's own renderer bounds or a zero-size box at its position, then grows
    /// to hold each child's result. An object without a renderer still adds its position as a
    /// point.
    /// </summary>
    public static Bounds GetOutermostRendererBounds(this GameObject go)
    {
        Bounds bounds;
        if (go.GetComponent<Renderer>() != null)
        {
            bounds = go.GetComponent<Renderer>().bounds;
        }
        else
        {
            bounds = new Bounds(go.transform.position, Vector3.zero);
        }
        for (int i = 0; i < go.transform.childCount; i++)
        {
            bounds.Encapsulate(GetOutermostRendererBounds(go.transform.GetChild(i).gameObject));
        }
        return bounds;
    }

    /// <summary>
    /// Splits the plane into nine regions around the rectangle: straight distance to an edge when
    /// the point is beside it, distance to the nearest corner when diagonal, and 0 inside. For a
    /// rect from (0,0) to (10,10), (-3,-4) gives 5 to corner (0,0) and (5,15) gives 5 to the top
    /// edge.
    /// </summary>
    public static float DistanceToRect(this Vector2 source, Rect target)
    {
        float distance;
        if (source.x < target.xMin)
        {
            if (source.y < target.yMin)
            {
                distance = Vector2.Distance(source, new Vector2(target.xMin, target.yMin));
            }
            else if (source.y < target.yMax)
            {
                distance = target.xMin - source.x;
            }
            else
            {
                distance = Vector2.Distance(source, new Vector2(target.xMin, target.yMax));
            }
        }
        else if (source.x < target.xMax)
        {
            if (source.y < target.yMin)
            {
                distance = target.yMin - source.y;
            }
            else if (source.y < target.yMax)
            {
                distance = 0f;
            }
            else
            {
                distance = source.y - target.yMax;
            }
        }
        else if (source.y < target.yMin)
        {
            distance = Vector2.Distance(source, new Vector2(target.xMax, target.yMin));
        }
        else if (source.y < target.yMax)
        {
            distance = source.x - target.xMax;
        }
        else
        {
            distance = Vector2.Distance(source, new Vector2(target.xMax, target.yMax));
        }
        return distance;
    }

    /// <summary>
    /// Removes one full turn towards zero when the magnitude exceeds 180, so 190 becomes -170 and
    /// -200 becomes 160. Only one turn is removed, so 900 becomes 540.
    /// </summary>
    public static float RegulateAngle(this float angle)
    {
        if (Mathf.Abs(angle) > 180f)
        {
            angle -= 360f * Mathf.Sign(angle);
        }
        return angle;
    }

    public static bool IsWithin(this float value, float min, float max)
    {
        return min <= value && value <= max;
    }

    public static Vector3 RegulateAngle(this Vector3 angle)
    {
        return new Vector3(RegulateAngle(angle.x), RegulateAngle(angle.y), RegulateAngle(angle.z));
    }

    /// <summary>
    /// The action is queued through UpdateManager.
    /// </summary>
    public static void BeginInvoke(this MonoBehaviour behavior, Action action)
    {
        UpdateManager.BeginInvoke(action);
    }

    public static void BeginInvoke(this MonoBehaviour behavior, Action action, float delay)
    {
        UpdateManager.BeginInvoke(action, delay);
    }

    /// <summary>
    /// The Color32 conversion turns each 0–1 channel into a byte, and alpha is included by default.
    /// </summary>
    public static string ToHexString(this Color clr)
    {
        Color32 color = clr;
        return ToHexString(color);
    }

    public static string ToHexString(this Color clr, bool alpha)
    {
        Color32 color = clr;
        return ToHexString(color, alpha);
    }

    /// <summary>
    /// The colour goes through Color32, so each channel is rounded to a byte before the hex value
    /// is applied.
    /// </summary>
    public static Color FromHexString(this Color clr, string hex)
    {
        Color32 color = clr;
        return FromHexString(color, hex);
    }

    public static string ToHexString(this Color32 c)
    {
        return ToHexString(c, true);
    }

    /// <summary>
    /// Formats the byte channels with a StringTable format string, with or without alpha.
    /// </summary>
    public static string ToHexString(this Color32 c, bool alpha)
    {
        string result;
        if (alpha)
        {
            result = string.Format(StringTable.Get(-474620725), c.r, c.g, c.b, c.a);
        }
        else
        {
            result = string.Format(StringTable.Get(-474620758), c.r, c.g, c.b);
        }
        return result;
    }

    /// <summary>
    /// Only 6-digit RRGGBB or 8-digit RRGGBBAA input is parsed; any other length, such as a leading
    /// '#', leaves the colour unchanged. "FF8000" gives r 255, g 128 and b 0 and keeps the alpha.
    /// Channels are assigned only after every parse succeeds, so a bad digit logs an exception and
    /// returns the input colour untouched.
    /// </summary>
    public static Color32 FromHexString(this Color32 c, string hex)
    {
        if (!string.IsNullOrEmpty(hex))
        {
            byte r = c.r;
            byte g = c.g;
            byte b = c.b;
            byte a = c.a;
            try
            {
                if (hex.Length == 6)
                {
                    r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
                    g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
                    b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
                }
                else if (hex.Length == 8)
                {
                    r = byte.Parse(hex.Substring(0, 2), NumberStyles.HexNumber);
                    g = byte.Parse(hex.Substring(2, 2), NumberStyles.HexNumber);
                    b = byte.Parse(hex.Substring(4, 2), NumberStyles.HexNumber);
                    a = byte.Parse(hex.Substring(6, 2), NumberStyles.HexNumber);
                }
                c.r = r;
                c.g = g;
                c.b = b;
                c.a = a;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
        return c;
    }

    /// <summary>
    /// Greedy walk over the table, taking each value as often as it fits: 1994 takes 1000, 900, 90
    /// and 4 in turn. Zero or negative input gives an empty string.
    /// </summary>
    public static string ToRomanString(this int value)
    {
        StringBuilder builder = new StringBuilder(5);
        foreach (KeyValuePair<int, string> pair in RomanNumbers.s_rgRomanNumbers)
        {
            while (value >= pair.Key)
            {
                value -= pair.Key;
                builder.Append(pair.Value);
            }
        }
        return builder.ToString();
    }

    /// <summary>
    /// Writes a StringTable header with the length, then comma-separated formatted bytes and a
    /// closing bracket. Null input gives a fixed StringTable string.
    /// </summary>
    public static string ToHexString(this byte[] rgBytes)
    {
        StringBuilder builder = new StringBuilder();
        if (rgBytes != null)
        {
            builder.Append(string.Format(StringTable.Get(-474620749), rgBytes.Length));
            for (int i = 0; i < rgBytes.Length; i++)
            {
                if (i > 0)
                {
                    builder.Append(',');
                }
                builder.Append(rgBytes[i].ToString(StringTable.Get(-474620922)));
            }
            builder.Append(']');
        }
        else
        {
            builder.Append(StringTable.Get(-474620787));
        }
        return builder.ToString();
    }

    public static string LimitLengthTo(this string value, int maxLength)
    {
        // The length is raised to at least 4 so that a three-character suffix still leaves at
        // least one character of the text.
        maxLength = Math.Max(4, maxLength);
        if (value.Length > maxLength)
        {
            // Keeps the first maxLength - 3 characters and appends the suffix, so "abcdefghij"
            // limited to 6 keeps "abc".
            value = value.Substring(0, maxLength - 3) + StringTable.Get(-474620770);
        }
        return value;
    }

    /// <summary>
    /// Returns the same instance when there is no whitespace or the input is null or empty;
    /// otherwise builds a copy without any char.IsWhiteSpace characters.
    /// </summary>
    public static string RemoveWhitespace(this string value)
    {
        if (!string.IsNullOrEmpty(value))
        {
            bool fFound = false;
            char[] rgChars = value.ToCharArray();
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < rgChars.Length; i++)
            {
                if (char.IsWhiteSpace(rgChars[i]))
                {
                    fFound = true;
                }
                else
                {
                    builder.Append(rgChars[i]);
                }
            }
            if (fFound)
            {
                value = builder.ToString();
            }
        }
        return value;
    }

    public static string ToJson(this object obj)
    {
        return JsonHelper.SerializeGeneric<object>(obj);
    }

    public static bool IsEven(this int value)
    {
        // A bit test rather than %, so negatives work too: -3 & 1 is 1, which counts as odd.
        return (value & 1) == 0;
    }

    public static bool IsOdd(this int value)
    {
        return !IsEven(value);
    }

    /// <summary>
    /// Adds one when the parity differs from the one asked for, always moving upwards: 7 with fEven
    /// true gives 8, and 8 with fEven false gives 9.
    /// </summary>
    public static int SnapTo(this int value, bool fEven)
    {
        int result;
        if (IsEven(value) == fEven)
        {
            result = value;
        }
        else
        {
            result = value + 1;
        }
        return result;
    }

    /// <summary>
    /// Big-endian (network) order to the machine's order.
    /// </summary>
    public static int NetworkToHostOrder(this int value)
    {
        return System.Net.IPAddress.NetworkToHostOrder(value);
    }

    /// <summary>
    /// The time the given number of seconds later.
    /// </summary>
    public static System.DateTime SecondsLater(this System.DateTime time, double seconds)
    {
        return time.AddSeconds(seconds);
    }
}
