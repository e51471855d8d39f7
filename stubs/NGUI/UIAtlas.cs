// Stand-in for the UI toolkit's UIAtlas: the material and sprite list that sprites draw from.
using System.Collections.Generic;
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public Material spriteMaterial;
	public List<UISpriteData> spriteList = new List<UISpriteData>();
	public float pixelSize = 1f;
	/// <summary>Another atlas that sprites of this one draw from instead.</summary>
	public UIAtlas replacement;

	/// <summary>The sprite of that name, or null.</summary>
	public UISpriteData GetSprite(string name)
	{
		return spriteList.Find(s => s.name == name);
	}

	/// <summary>Nothing is drawn, so no sprite has to rebuild.</summary>
	public void MarkAsChanged()
	{
	}
}
