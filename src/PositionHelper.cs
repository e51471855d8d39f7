using UnityEngine;

/// <summary>
/// The key binding of the index-th entry, under the name the trap training dialog uses.
/// </summary>
public static class PositionHelper
{
	public static void SetChildToParentPosition(GameObject source, GameObject target, Vector3 offset, int index)
	{
		KeyBinding.TriggerBinding(source, target, offset, index);
	}
}
