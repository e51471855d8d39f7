// Stand-in for the UI toolkit's UIWidget: a rectangle with colour, depth, size and pivot.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		Left,
		Center,
		Right,
	}

	public enum AspectRatioSource
	{
		Free,
		BasedOnWidth,
		BasedOnHeight,
	}

	public Color color = Color.white;
	public int depth;
	public Pivot pivot = Pivot.Center;
	public AspectRatioSource keepAspectRatio = AspectRatioSource.Free;
	public bool autoResizeBoxCollider;
	public Material material;

	public int width = 100;
	public int height = 100;

	/// <summary>Sizes the widget to its art; a widget without art keeps its size.</summary>
	public virtual void MakePixelPerfect()
	{
	}

	public override float alpha
	{
		get { return color.a; }
		set { color.a = value; }
	}

	/// <summary>Where the pivot lies in the rectangle, halfway up: x is 0 at the left, 1 at the right.</summary>
	public Vector2 pivotOffset
	{
		get { return new Vector2((int)pivot * 0.5f, 0.5f); }
	}
}
