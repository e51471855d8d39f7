// Stand-in for the UI toolkit's UITexture: a widget showing a texture.
using UnityEngine;

public class UITexture : UIBasicSprite
{
	public Texture mainTexture;
	public Shader shader;

	/// <summary>Takes the texture's size.</summary>
	public override void MakePixelPerfect()
	{
		if (mainTexture != null)
		{
			width = mainTexture.width;
			height = mainTexture.height;
		}
	}
}
