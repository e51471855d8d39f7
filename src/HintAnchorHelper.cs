using UnityEngine;

/// <summary>
/// The key binding of the index-th entry, under the name the battle's troop list uses.
/// </summary>
public static class HintAnchorHelper
{
	public static void Register(GameObject source, GameObject target, Vector3 offset, int index)
	{
		KeyBinding.TriggerBinding(source, target, offset, index);
	}
}
