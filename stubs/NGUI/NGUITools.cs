// Stand-in for the UI toolkit's NGUITools: helpers for the UI's objects.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class NGUITools
{
	/// <summary>Adds a copy of the prefab, named as the prefab, under the parent: on its layer, at its origin, unturned and unscaled.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject copy = Object.Instantiate(prefab);
		copy.name = prefab.name;
		if (parent == null)
		{
			return copy;
		}
		copy.layer = parent.layer;
		Transform pose = copy.transform;
		pose.SetParent(parent.transform, false);
		pose.localScale = Vector3.one;
		pose.localRotation = Quaternion.identity;
		pose.localPosition = Vector3.zero;
		return copy;
	}

	/// <summary>Sends the message to every object with a script that has a method of that name.</summary>
	public static void Broadcast(string funcName)
	{
		HashSet<GameObject> receivers = new HashSet<GameObject>();
		foreach (MonoBehaviour mb in Object.FindObjectsOfType<MonoBehaviour>())
		{
			for (System.Type t = mb.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			{
				if (t.GetMember(funcName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Length > 0)
				{
					receivers.Add(mb.gameObject);
					break;
				}
			}
		}
		foreach (GameObject go in receivers)
		{
			go.SendMessage(funcName);
		}
	}

	public static void DestroyImmediate(GameObject go)
	{
		if (go != null)
		{
			Object.DestroyImmediate(go);
		}
	}

	/// <summary>The component on the object or the nearest of its parents that has one.</summary>
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
		{
			T comp = t.GetComponent<T>();
			if (comp != null)
			{
				return comp;
			}
		}
		return null;
	}

	/// <summary>Nothing is drawn, so no panel has to rebuild.</summary>
	public static void MarkParentAsChanged(GameObject go)
	{
	}

	public static void UpdateWidgetCollider(GameObject go)
	{
		UpdateWidgetCollider(go, false);
	}

	/// <summary>Sizes the object's box collider to its widget.</summary>
	public static void UpdateWidgetCollider(GameObject go, bool considerInactive)
	{
		BoxCollider box = go.GetComponent<BoxCollider>();
		UIWidget w = go.GetComponent<UIWidget>();
		if (box == null || w == null)
		{
			return;
		}
		Vector2 po = w.pivotOffset;
		box.center = new Vector3((0.5f - po.x) * w.width, (0.5f - po.y) * w.height, 0f);
		box.size = new Vector3(w.width, w.height, 0f);
	}
}
