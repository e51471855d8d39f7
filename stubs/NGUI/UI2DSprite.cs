// Stand-in for the UI toolkit's UI2DSprite: a widget showing an engine Sprite.
using UnityEngine;

public class UI2DSprite : UIBasicSprite
{
	public Sprite sprite2D;
	public Shader shader;
}
