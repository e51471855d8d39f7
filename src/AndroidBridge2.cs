/// <summary>
/// Forwards calls from C# to static methods of a Java plugin class through UnityEngine's Java
/// bridge. The constructor runs its setup only on Android. There it reads an activity object from a
/// static field of one Java class, asks that activity for a context object, and opens the plugin
/// class; on other platforms all four fields stay null. Each public method passes its arguments to
/// a plugin method named through the string table, adding the activity or context where needed.
/// Dictionaries are first turned into Java map objects by ToJavaMap, which drops null values and
/// handles one nested map, or by ToJavaMapUnfiltered, which logs the map it builds.
/// </summary>
public sealed class AndroidBridge2 {
    /// <summary>
    /// Java class whose static field, named through the string table, supplies the activity.
    /// </summary>
    private UnityEngine.AndroidJavaClass unityPlayerClass;

    /// <summary>
    /// Activity object read from that static field; it goes first in the argument list of most
    /// calls that need it.
    /// </summary>
    private UnityEngine.AndroidJavaObject activity;

    /// <summary>
    /// Object returned by a no-argument method on the activity; TrackEventWithParams and
    /// FlushEvents pass it to the plugin.
    /// </summary>
    private UnityEngine.AndroidJavaObject context;

    /// <summary>
    /// Java class whose static methods every public call reaches, through CallPlugin or, for
    /// QueryFlag, CallStatic directly.
    /// </summary>
    private UnityEngine.AndroidJavaObject pluginClass;

    /// <summary>
    /// This and the next two delegates serve the LINQ calls in ToJavaMap; each is created on first
    /// use from the static helpers at the end of the class and then reused.
    /// </summary>
    private static System.Func<System.Collections.Generic.KeyValuePair<string, object>, bool> hasValueFilter;

    private static System.Func<System.Collections.Generic.KeyValuePair<string, object>, string> keySelector;

    private static System.Func<System.Collections.Generic.KeyValuePair<string, object>, object> valueSelector;

    public AndroidBridge2() {
        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android) {
            unityPlayerClass = new UnityEngine.AndroidJavaClass(StringTable.igx(-474614094));
            // The context is read from the activity, so the activity must be fetched first.
            activity = unityPlayerClass.GetStatic<UnityEngine.AndroidJavaObject>(StringTable.igx(-474614121));
            context = activity.Call<UnityEngine.AndroidJavaObject>(StringTable.igx(-474613895), new object[]{});
            pluginClass = new UnityEngine.AndroidJavaClass(StringTable.igx(-474613950));
        }
    }

    /// <summary>
    /// Builds a new Java map object from values; a null dictionary gives an empty map. Null values
    /// are dropped by the filter, and an entry is put only when its value matches one of the
    /// branches below, so values of other types are left out of the map.
    /// </summary>
    private UnityEngine.AndroidJavaObject ToJavaMap(System.Collections.Generic.Dictionary<string, object> values) {
        UnityEngine.AndroidJavaObject map = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613972), new object[]{});
        if (values != null) {
            if (hasValueFilter == null) {
                hasValueFilter = HasValue;
            }
            System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>> nonNullEntries = System.Linq.Enumerable.Where(values, hasValueFilter);
            if (keySelector == null) {
                keySelector = GetKey;
            }
            if (valueSelector == null) {
                valueSelector = GetValue;
            }
            // ToDictionary copies the non-null entries into a new dictionary; the keys come from a
            // Dictionary and so stay unique, which keeps ToDictionary from throwing on duplicates.
            System.Collections.Generic.Dictionary<string, object> filtered = System.Linq.Enumerable.ToDictionary(nonNullEntries, keySelector, valueSelector);
            // The JNI method ID of the map's put method, given by name and signature from the
            // string table, is looked up once per call and reused for every top-level entry.
            // putArgs is reused too, so its value slot is cleared at the start of each entry.
            System.IntPtr putMethod = UnityEngine.AndroidJNIHelper.GetMethodID(map.GetRawClass(), StringTable.igx(-474613964), StringTable.igx(-474614014), false);
            object[] putArgs = new object[2];
            putArgs[0] = putArgs[1] = null;
            foreach (System.Collections.Generic.KeyValuePair<string, object> entry in filtered) {
                // Each key becomes a new Java object built from the key string and is disposed in
                // the finally block after the put.
                UnityEngine.AndroidJavaObject javaKey = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613811), new object[]{entry.Key});
                try {
                    putArgs[0] = javaKey;
                    putArgs[1] = null;
                    if (entry.Value != null && entry.Value.Equals(StringTable.igx(-474613804)) || entry.Value.Equals(StringTable.igx(-474613854))) {
                        // The first marker value maps to one flag string and the other marker to a
                        // second one; either flag is wrapped with the same Java class constructor.
                        string flag = entry.Value.Equals(StringTable.igx(-474613804)) ? StringTable.igx(-474614269) : StringTable.igx(-474614217);
                        putArgs[1] = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613829), new object[]{flag});
                    } else if (entry.Value != null) {
                        // A value whose runtime type name equals the string-table name is wrapped
                        // with the same constructor as the keys.
                        if (entry.Value.GetType().ToString() == StringTable.igx(-474613885)) {
                            putArgs[1] = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613811), new object[]{entry.Value});
                        } else if (entry.Key == StringTable.igx(-474613865)) {
                            System.Collections.Generic.Dictionary<string, object> nested = (System.Collections.Generic.Dictionary<string, object>)entry.Value;
                            UnityEngine.AndroidJavaObject nestedMap = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613972), new object[]{});
                            // The nested map gets its own put method ID and argument array, built
                            // the same way as the outer ones.
                            System.IntPtr nestedPutMethod = UnityEngine.AndroidJNIHelper.GetMethodID(nestedMap.GetRawClass(), StringTable.igx(-474613964), StringTable.igx(-474614014), false);
                            object[] nestedArgs = new object[2];
                            nestedArgs[0] = nestedArgs[1] = null;
                            foreach (System.Collections.Generic.KeyValuePair<string, object> nestedEntry in nested) {
                                nestedArgs[0] = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613811), new object[]{nestedEntry.Key});
                                nestedArgs[1] = null;
                                // A null nested value is skipped before its type is read.
                                if (nestedEntry.Value == null) {
                                    continue;
                                }
                                if (nestedEntry.Value.GetType().ToString() == StringTable.igx(-474613885)) {
                                    nestedArgs[1] = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613811), new object[]{nestedEntry.Value});
                                } else if (nestedEntry.Key == StringTable.igx(-474613636) && nestedEntry.Value.GetType().ToString() == StringTable.igx(-474613682)) {
                                    string[] items = (string[])nestedEntry.Value;
                                    UnityEngine.AndroidJavaObject javaList = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613680), new object[]{});
                                    System.IntPtr addMethod = UnityEngine.AndroidJNIHelper.GetMethodID(javaList.GetRawClass(), StringTable.igx(-474613698), StringTable.igx(-474613708), false);
                                    object[] addArgs = new object[1];
                                    // Null items are skipped, so the list can be shorter than the
                                    // array: {"a", null, "b"} adds two items.
                                    foreach (string item in items) {
                                        if (item != null) {
                                            addArgs[0] = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613811), new object[]{item});
                                            UnityEngine.AndroidJNI.CallBooleanMethod(javaList.GetRawObject(), addMethod, UnityEngine.AndroidJNIHelper.CreateJNIArgArray(addArgs));
                                        }
                                    }
                                    // The filled list is passed to another constructor of the same
                                    // list class, and that new object is what goes into the map.
                                    nestedArgs[1] = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613680), new object[]{javaList});
                                }
                                // Nested values of any other type leave nestedArgs[1] null and are
                                // not put.
                                if (nestedArgs[1] != null) {
                                    UnityEngine.AndroidJNI.CallObjectMethod(nestedMap.GetRawObject(), nestedPutMethod, UnityEngine.AndroidJNIHelper.CreateJNIArgArray(nestedArgs));
                                }
                            }
                            // As with the list, the nested map is handed to a constructor of the
                            // map class, and the new object becomes the outer value.
                            putArgs[1] = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613972), new object[]{nestedMap});
                        }
                    }
                    // An entry whose value matched no branch is skipped here.
                    if (putArgs[1] != null) {
                        UnityEngine.AndroidJNI.CallObjectMethod(map.GetRawObject(), putMethod, UnityEngine.AndroidJNIHelper.CreateJNIArgArray(putArgs));
                    }
                } finally {
                    ((System.IDisposable)javaKey).Dispose();
                }
            }
        }
        return map;
    }

    /// <summary>
    /// Builds a Java map like ToJavaMap but without the LINQ filter or the nested-map branch. Null
    /// values are skipped inline. Values of the string-table type are wrapped, with marker values
    /// turned into flag objects first. The list key becomes a Java list, and any other value is
    /// dropped. The finished map is written to the log.
    /// </summary>
    private UnityEngine.AndroidJavaObject ToJavaMapUnfiltered(System.Collections.Generic.Dictionary<string, object> values) {
        UnityEngine.AndroidJavaObject map = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613972), new object[]{});
        if (values != null) {
            object[] putArgs = new object[2];
            putArgs[0] = putArgs[1] = null;
            System.IntPtr putMethod = UnityEngine.AndroidJNIHelper.GetMethodID(map.GetRawClass(), StringTable.igx(-474613964), StringTable.igx(-474614014), false);
            foreach (System.Collections.Generic.KeyValuePair<string, object> entry in values) {
                putArgs[0] = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613811), new object[]{entry.Key});
                putArgs[1] = null;
                // A null value is skipped before its type is read.
                if (entry.Value == null) {
                    continue;
                }
                // Here the marker test sits inside the type check, whereas ToJavaMap runs it
                // before any type check.
                if (entry.Value.GetType().ToString() == StringTable.igx(-474613885)) {
                    if (entry.Value != null && entry.Value.Equals(StringTable.igx(-474613804)) || entry.Value.Equals(StringTable.igx(-474613854))) {
                        string flag = entry.Value.Equals(StringTable.igx(-474613804)) ? StringTable.igx(-474614269) : StringTable.igx(-474614217);
                        putArgs[1] = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613829), new object[]{flag});
                    } else {
                        putArgs[1] = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613811), new object[]{entry.Value});
                    }
                } else if (entry.Key == StringTable.igx(-474613636) && entry.Value.GetType().ToString() == StringTable.igx(-474613682)) {
                    string[] items = (string[])entry.Value;
                    UnityEngine.AndroidJavaObject javaList = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613680), new object[]{});
                    System.IntPtr addMethod = UnityEngine.AndroidJNIHelper.GetMethodID(javaList.GetRawClass(), StringTable.igx(-474613698), StringTable.igx(-474613708), false);
                    object[] addArgs = new object[1];
                    foreach (string item in items) {
                        if (item != null) {
                            addArgs[0] = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613811), new object[]{item});
                            UnityEngine.AndroidJNI.CallBooleanMethod(javaList.GetRawObject(), addMethod, UnityEngine.AndroidJNIHelper.CreateJNIArgArray(addArgs));
                        }
                    }
                    putArgs[1] = new UnityEngine.AndroidJavaObject(StringTable.igx(-474613680), new object[]{javaList});
                }
                if (putArgs[1] != null) {
                    UnityEngine.AndroidJNI.CallObjectMethod(map.GetRawObject(), putMethod, UnityEngine.AndroidJNIHelper.CreateJNIArgArray(putArgs));
                }
            }
        }
        UnityEngine.Debug.Log(StringTable.igx(-474613744) + map);
        return map;
    }

    /// <summary>
    /// Every plugin call goes through pluginClass, which the constructor sets only on Android.
    /// </summary>
    private void CallPlugin(string methodName, object[] args) {
        pluginClass.CallStatic(methodName, args);
    }

    private void CallPlugin(string methodName) {
        pluginClass.CallStatic(methodName, new object[]{});
    }

    /// <summary>
    /// Copies the string parameters into an object dictionary so they can go through ToJavaMap,
    /// which also drops null values; the context object, not the activity, leads the argument list.
    /// </summary>
    public void TrackEventWithParams(string category, string action, string label, System.Collections.Generic.Dictionary<string, string> parameters) {
        System.Collections.Generic.Dictionary<string, object> values = new System.Collections.Generic.Dictionary<string, object>();
        foreach (System.Collections.Generic.KeyValuePair<string, string> parameter in parameters) {
            values.Add(parameter.Key, parameter.Value);
        }
        CallPlugin(StringTable.igx(-474613517), new object[]{context, category, action, label, ToJavaMap(values)});
    }

    public void FlushEvents() {
        CallPlugin(StringTable.igx(-474613517), new object[]{context});
    }

    public int QueryFlag(bool flag) {
        // Calls pluginClass directly, without CallPlugin, and returns the plugin method's int
        // result.
        return pluginClass.CallStatic<int>(StringTable.igx(-474613555), new object[]{flag});
    }

    public void SetUserProperty(string name, string value) {
        CallPlugin(StringTable.igx(-474613592), new object[]{name, value});
    }

    public void SetUserId(string userId) {
        CallPlugin(StringTable.igx(-474613582), new object[]{userId});
    }

    public void TrackScreen(string screenName) {
        CallPlugin(StringTable.igx(-474613606), new object[]{activity, screenName});
    }

    public void TrackSimpleEvent(string eventName) {
        CallPlugin(StringTable.igx(-474613408), new object[]{eventName});
    }

    public void StartSession() {
        CallPlugin(StringTable.igx(-474613430));
    }

    public void TrackEventWithLabel(string category, string action, string label) {
        CallPlugin(StringTable.igx(-474613411), new object[]{category, action, label});
    }

    public void EndSession() {
        CallPlugin(StringTable.igx(-474613463));
    }

    public void TrackPurchase(System.Collections.Generic.Dictionary<string, object> purchase) {
        // The purchase data goes through ToJavaMap, so null values and values matching no branch
        // are left out.
        CallPlugin(StringTable.igx(-474613446), new object[]{activity, ToJavaMap(purchase)});
    }

    public void TrackEventWithAttributes(string eventName, System.Collections.Generic.Dictionary<string, object> attributes) {
        CallPlugin(StringTable.igx(-474613491), new object[]{activity, eventName, ToJavaMap(attributes)});
    }

    public void SetUserAttributes(string userId, System.Collections.Generic.Dictionary<string, object> attributes) {
        CallPlugin(StringTable.igx(-474613482), new object[]{activity, userId, ToJavaMap(attributes)});
    }

    public void SetGlobalAttributes(System.Collections.Generic.Dictionary<string, object> attributes) {
        CallPlugin(StringTable.igx(-474613254), new object[]{activity, ToJavaMap(attributes)});
    }

    public void ResetSession() {
        CallPlugin(StringTable.igx(-474613446));
    }

    public void SetCustomParam(string param) {
        CallPlugin(StringTable.igx(-474613491), new object[]{param});
    }

    public void RemoveCustomParam(string param) {
        CallPlugin(StringTable.igx(-474613482), new object[]{param});
    }

    public void ClearAllParams() {
        CallPlugin(StringTable.igx(-474613254));
    }

    public void TrackRevenueDetails(System.Collections.Generic.Dictionary<string, object> details) {
        // This call and the next three use ToJavaMapUnfiltered, so their maps are written to the
        // log and have no nested-map branch.
        CallPlugin(StringTable.igx(-474613259), new object[]{ToJavaMapUnfiltered(details)});
    }

    public void TrackNamedRevenue(string name, System.Collections.Generic.Dictionary<string, object> details) {
        CallPlugin(StringTable.igx(-474613292), new object[]{name, ToJavaMapUnfiltered(details)});
    }

    public void TrackNamedEvent(string name, System.Collections.Generic.Dictionary<string, object> attributes) {
        CallPlugin(StringTable.igx(-474613327), new object[]{name, ToJavaMapUnfiltered(attributes)});
    }

    public void TrackRawEvent(System.Collections.Generic.Dictionary<string, object> attributes) {
        CallPlugin(StringTable.igx(-474613347), new object[]{ToJavaMapUnfiltered(attributes)});
    }

    public void SendJsonPayload(System.Collections.Generic.Dictionary<string, object> payload) {
        // The payload is sent as one JSON string from HSMiniJSON instead of as a Java map.
        CallPlugin(StringTable.igx(-474613148), new object[]{HSMiniJSON.Json.Serialize(payload)});
    }

    public void SetPushToken(string token) {
        CallPlugin(StringTable.igx(-474613174), new object[]{activity, token});
    }

    public void SetLanguage(string language) {
        CallPlugin(StringTable.igx(-474613157), new object[]{language});
    }

    public void RequestPermissions() {
        CallPlugin(StringTable.igx(-474613216));
    }

    public void OpenDeepLink(string link) {
        // Here the activity follows the link argument instead of leading the list.
        CallPlugin(StringTable.igx(-474613245), new object[]{link, activity});
    }

    /// <summary>
    /// Filter for ToJavaMap that keeps entries whose value is not null.
    /// </summary>
    private static bool HasValue(System.Collections.Generic.KeyValuePair<string, object> entry) {
        return entry.Value != null;
    }

    private static string GetKey(System.Collections.Generic.KeyValuePair<string, object> entry) {
        return entry.Key;
    }

    private static object GetValue(System.Collections.Generic.KeyValuePair<string, object> entry) {
        return entry.Value;
    }
}
