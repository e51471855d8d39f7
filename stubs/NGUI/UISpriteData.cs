// Stand-in for the UI toolkit's UISpriteData: one sprite's name and size in an atlas.
public class UISpriteData
{
	public string name;
	public int width;
	public int height;
}
