/*
 * Turns a target GameObject into an emblem display made of two prefab loaders, one for the shape
 * and one for the symbol, both anchored to fill the target. Loaders already on the target are
 * emptied and removed first, so rebuilding on the same object does not stack them. SetEmblem
 * stores an emblem and reloads both prefabs, tinting every widget under the loaded shape with the
 * emblem's color; a null emblem clears both loaders.
 */
using UnityEngine;
using Mineria.GUI;

public sealed class EmblemView
{
	UIPrefabLoader shapeLoader;
	UIPrefabLoader symbolLoader;
	GameObject root;
	Emblem emblem;
	
	public GameObject GetRoot ()
	{
		return root;
	}
	
	public EmblemView (GameObject target)
	{
		var uiPrefabLoaders = target.GetComponents<UIPrefabLoader>();
		if (uiPrefabLoaders != null)
		{
			for (var i = 0; i < uiPrefabLoaders.Length; i++)
				uiPrefabLoaders[i].Prefab = null;
			target.RemoveComponents<UIPrefabLoader>();
		}
		root = target;
		shapeLoader = target.AddComponent<UIPrefabLoader>();
		symbolLoader = target.AddComponent<UIPrefabLoader>();
		
		shapeLoader.Offset = Vector3.zero;
		shapeLoader.Rotation = Vector3.zero;
		shapeLoader.Scale = Vector3.one;
		shapeLoader.Depth = 55;
		shapeLoader.IsUIObject = true;
		shapeLoader.AnchorTarget = target.transform;
		shapeLoader.Left = shapeLoader.Right = shapeLoader.Bottom = shapeLoader.Top = 0;
		
		symbolLoader.Offset = Vector3.zero;
		symbolLoader.Rotation = Vector3.zero;
		symbolLoader.Scale = Vector3.one;
		// The symbol sits one depth above the shape.
		symbolLoader.Depth = 56;
		symbolLoader.IsUIObject = true;
		symbolLoader.AnchorTarget = target.transform;
		symbolLoader.Left = symbolLoader.Right = symbolLoader.Bottom = symbolLoader.Top = 0;
		
		// Starts from the emblem unpacked from 0 rather than from null.
		SetEmblem(Emblem.FromPacked(0));
	}
	
	public Emblem GetEmblem ()
	{
		return emblem;
	}
	
	public void SetEmblem (Emblem target)
	{
		emblem = target;
		Refresh();
	}
	
	private void Refresh ()
	{
		if (emblem != null)
		{
			symbolLoader.Prefab = emblem.Symbol;
			shapeLoader.Prefab = emblem.Shape;
			
			// The tint reads the shape loader's LoadedObject right after its Prefab is assigned.
			var widgets = shapeLoader.LoadedObject.GetAllComponents<UIWidget>();
			for (var i = 0; i < widgets.Count; i++)
				widgets[i].color = emblem.Color;
		}
		else
		{
			symbolLoader.Prefab = null;
			shapeLoader.Prefab = null;
		}
	}
}
