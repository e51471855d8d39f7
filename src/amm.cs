using UnityEngine;

/// <summary>
/// The key binding of the index-th entry, under the name the troop picker uses.
/// </summary>
public static class amm
{
	public static void ihz(GameObject source, GameObject target, Vector3 offset, int index)
	{
		KeyBinding.TriggerBinding(source, target, offset, index);
	}
}
