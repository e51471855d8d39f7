/*
 * Holds a fixed table of ten number-row keys, Alpha1 through Alpha9 and then Alpha0, each paired
 * with a label looked up from StringTable when the class is first used. TriggerBinding turns a
 * table index into a call to ApplyBinding, passing through the source, target and offset unchanged
 * together with that entry's key and label.
 */
using UnityEngine;

public sealed class KeyBinding
{
    public KeyCode Key;
    public string Label;

    /// <summary>
    /// Index 0 is Alpha1 and index 9 is Alpha0, so the order follows the keyboard row.
    /// </summary>
    private static KeyBinding[] bindings = new KeyBinding[]
    {
        new KeyBinding { Key = KeyCode.Alpha1, Label = StringTable.GetString(-474651614) },
        new KeyBinding { Key = KeyCode.Alpha2, Label = StringTable.GetString(-474651589) },
        new KeyBinding { Key = KeyCode.Alpha3, Label = StringTable.GetString(-474651600) },
        new KeyBinding { Key = KeyCode.Alpha4, Label = StringTable.GetString(-474651639) },
        new KeyBinding { Key = KeyCode.Alpha5, Label = StringTable.GetString(-474651642) },
        new KeyBinding { Key = KeyCode.Alpha6, Label = StringTable.GetString(-474651617) },
        new KeyBinding { Key = KeyCode.Alpha7, Label = StringTable.GetString(-474651628) },
        new KeyBinding { Key = KeyCode.Alpha8, Label = StringTable.GetString(-474651411) },
        new KeyBinding { Key = KeyCode.Alpha9, Label = StringTable.GetString(-474651398) },
        new KeyBinding { Key = KeyCode.Alpha0, Label = StringTable.GetString(-474651405) }
    };

    public static void TriggerBinding(GameObject source, GameObject target, Vector3 offset, int index)
    {
        // Only the upper bound is checked, so an index of 10 or more is silently ignored. A
        // negative index reaches the array access and throws IndexOutOfRangeException.
        if (index < bindings.Length)
        {
            ApplyBinding(source, target, offset, bindings[index].Key, bindings[index].Label);
        }
    }

    public static void ApplyBinding(GameObject source, GameObject target, Vector3 offset, KeyCode key, string label)
    {
    }
}
