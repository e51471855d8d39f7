// Stand-in for the UI toolkit's UILabel: a widget showing text.
using UnityEngine;

public class UILabel : UIWidget
{
	public enum Effect
	{
		None,
		Shadow,
	}

	public enum Overflow
	{
		ShrinkContent,
		ClampContent,
		ResizeHeight,
	}

	public string text = string.Empty;
	public int fontSize;
	public Effect effectStyle = Effect.None;
	public Vector2 effectDistance = Vector2.one;
	public Overflow overflowMethod = Overflow.ShrinkContent;
	public bool supportEncoding = true;

	/// <summary>No font is drawn, so the printed text takes the widget's size.</summary>
	public Vector2 printedSize
	{
		get { return new Vector2(width, height); }
	}
}
