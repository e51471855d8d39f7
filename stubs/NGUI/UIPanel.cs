// Stand-in for the UI toolkit's UIPanel: the depth, alpha and clip region of a group of widgets.
using UnityEngine;

public class UIPanel : UIRect
{
	public int depth;
	public Vector4 baseClipRegion;
	public Vector2 clipOffset;

	public float width
	{
		get { return baseClipRegion.z; }
	}

	public float height
	{
		get { return baseClipRegion.w; }
	}

	public Vector2 GetViewSize()
	{
		return new Vector2(baseClipRegion.z, baseClipRegion.w);
	}

	/// <summary>The clip region's corners in world space: bottom left, top left, top right, bottom right.</summary>
	public Vector3[] worldCorners
	{
		get
		{
			float x0 = clipOffset.x + baseClipRegion.x - baseClipRegion.z * 0.5f;
			float y0 = clipOffset.y + baseClipRegion.y - baseClipRegion.w * 0.5f;
			float x1 = x0 + baseClipRegion.z;
			float y1 = y0 + baseClipRegion.w;
			return new Vector3[]
			{
				transform.TransformPoint(new Vector3(x0, y0, 0f)),
				transform.TransformPoint(new Vector3(x0, y1, 0f)),
				transform.TransformPoint(new Vector3(x1, y1, 0f)),
				transform.TransformPoint(new Vector3(x1, y0, 0f)),
			};
		}
	}
}
