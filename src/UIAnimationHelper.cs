using UnityEngine;

/// <summary>
/// The key binding of the index-th visible entry, under the name the troop training list uses.
/// </summary>
public static class UIAnimationHelper
{
	public static void AnimateIn(GameObject source, GameObject target, Vector3 offset, int index)
	{
		KeyBinding.TriggerBinding(source, target, offset, index);
	}
}
