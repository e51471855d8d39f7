// Stand-in for the UI toolkit's UIBasicSprite: what the sprite widgets share (draw type, flip).
public class UIBasicSprite : UIWidget
{
	public enum Type
	{
		Simple,
	}

	public enum Flip
	{
		Nothing,
		Horizontally,
		Vertically,
	}

	public Type type = Type.Simple;
	public Flip flip = Flip.Nothing;
}
