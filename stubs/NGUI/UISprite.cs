// Stand-in for the UI toolkit's UISprite: a widget showing a named sprite of an atlas.
public class UISprite : UIBasicSprite
{
	public UIAtlas atlas;
	public string spriteName;
}
