/*
 * Owns a LineRenderer on a child object named AirtrackDraw under the given transform. SetPoints
 * replaces the line's vertices, and disposing destroys that child object.
 */
using System;
using UnityEngine;
using Mineria;
using Mineria.Data;
using Mineria.Network;
using Mineria.GUI;
using SH;
using SH.GUI;
using SH.GUI.Dialog;

public sealed class LineDrawer : DisposableObject
{
	private LineRenderer lineRenderer;
	
	public LineDrawer(Transform a) : base()
	{
		GameObject b;
		b = new GameObject("AirtrackDraw");
		b.transform.parent = a;
		this.lineRenderer = b.AddComponent<LineRenderer>();
		this.lineRenderer.SetWidth(0.02F, 0.02F);
	}
	
	public void SetPoints(Vector3[] a)
	{
		// A null array clears the line to zero vertices instead of keeping the old points.
		if ((a != null))
		{
			this.lineRenderer.SetVertexCount(a.Length);
			for (int i = 0; (i < a.Length); ++i)
			{
				this.lineRenderer.SetPosition(i, a[i]);
			}
		}
		else
		{
			this.lineRenderer.SetVertexCount(0);
		}
	}
	
	protected override void _DisposeInternal ()
	{
		if ((this.lineRenderer != null))
		{
			UnityEngine.Object.Destroy(this.lineRenderer.gameObject);
			this.lineRenderer = null;
		}
	}
}
