/*
 * Wraps one Java class, reached through Unity's AndroidJavaClass, in five static methods. Each
 * method passes its two strings to a different static Java method and returns the int it gives
 * back. The class handle is created on the first call and reused after that.
 */
using UnityEngine;

public sealed class AndroidBridge
{
    /// <summary>
    /// Stays null until the first call, and _EnsureClass fills it.
    /// </summary>
    static AndroidJavaClass _javaClass;

    /// <summary>
    /// The constructor is private, so the type is only used through its static methods.
    /// </summary>
    AndroidBridge() { }

    static void _EnsureClass() {
        // The lookup runs once; every later call reuses the same handle.
        if (_javaClass == null) {
            _javaClass = new AndroidJavaClass(StringTable.igx(-474613228));
        }
    }

    public static int CallFirst(string a, string b) {
        _EnsureClass();
        return _javaClass.CallStatic<int>(StringTable.igx(-474612996), a, b);
    }

    public static int CallSecond(string a, string b) {
        _EnsureClass();
        return _javaClass.CallStatic<int>(StringTable.igx(-474613004), a, b);
    }

    public static int CallThird(string a, string b) {
        _EnsureClass();
        return _javaClass.CallStatic<int>(StringTable.igx(-474613044), a, b);
    }

    public static int CallFourth(string a, string b) {
        _EnsureClass();
        return _javaClass.CallStatic<int>(StringTable.igx(-474613052), a, b);
    }

    public static int CallFifth(string a, string b) {
        _EnsureClass();
        return _javaClass.CallStatic<int>(StringTable.igx(-474613028), a, b);
    }
}
