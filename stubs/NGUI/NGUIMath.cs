// Stand-in for the UI toolkit's NGUIMath: the bounds of the widgets under an object.
using UnityEngine;

public static class NGUIMath
{
	/// <summary>The bounds of the widgets in the content's hierarchy, in relativeTo's space.</summary>
	public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
	{
		bool found = false;
		Bounds b = new Bounds(Vector3.zero, Vector3.zero);
		foreach (UIWidget w in content.GetComponentsInChildren<UIWidget>())
		{
			Vector2 po = w.pivotOffset;
			float x0 = -po.x * w.width;
			float y0 = -po.y * w.height;
			float[] xs = { x0, x0 + w.width };
			float[] ys = { y0, y0 + w.height };
			foreach (float x in xs)
			{
				foreach (float y in ys)
				{
					Vector3 p = relativeTo.InverseTransformPoint(w.transform.TransformPoint(new Vector3(x, y, 0f)));
					if (!found)
					{
						b = new Bounds(p, Vector3.zero);
						found = true;
					}
					else
					{
						b.Encapsulate(p);
					}
				}
			}
		}
		return b;
	}
}
