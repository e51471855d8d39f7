/*
 * Converts between screen points, points on the world ground plane y = 0, and a square tile grid
 * whose side is tileSize. Screen points become ground points by casting a camera ray onto that
 * plane; grid values are x and z divided by tileSize. The two rect methods project screen edge
 * midpoints or screen corners to the grid and take their extent. AddQuad appends one flat
 * rectangle's vertices, triangle indices and UVs to caller-owned mesh lists.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public static class ScreenGeometry
{
	public static readonly Plane groundPlane = new Plane(new Vector3(0f, 1f, 0f), new Vector3(0f, 0f, 0f));
	/// <summary>
	/// Every grid conversion divides or multiplies by this shared mutable value. It must be
	/// nonzero, and changing it moves all later grid results.
	/// </summary>
	public static float tileSize = 0.15f;
	
	public static Vector3 ScreenToGround(Camera a, Vector3 b)
	{
		Ray ray = a.ScreenPointToRay(b);
		float d = 0f;
		// The hit flag is ignored. A ray parallel to the plane gives d = 0, which returns the ray
		// origin. A ray pointing away from the plane gives a negative d, which returns a point
		// behind the origin.
		groundPlane.Raycast(ray, out d);

		return ray.GetPoint(d);
	}
	
	public static Vector2 ScreenToGridPosition(Camera a, Vector3 b)
	{
		return WorldToGrid(ScreenToGround(a, b));
	}
	
	public static Vector2 ScreenToGridFloat(Camera a, Vector3 b)
	{
		return WorldToGridFloat(ScreenToGround(a, b));
	}
	
	public static Rect GetScreenEdgeRect(Camera a)
	{
		// Uses the midpoints of the four screen edges, found with integer halving (a width of 1081
		// gives 540). Under a tilted camera this rect can be narrower than the corner-based
		// bounds.
		float bottomY = ((Vector3)ScreenToGridPosition(a, new Vector2((float)(Screen.width / 2), 0f))).y;
		float topY = ((Vector3)ScreenToGridPosition(a, new Vector2((float)(Screen.width / 2), (float)Screen.height))).y;
		Vector3 left = (Vector3)ScreenToGridPosition(a, new Vector2(0f, (float)(Screen.height / 2)));
		Vector3 right = (Vector3)ScreenToGridPosition(a, new Vector2((float)Screen.width, (float)(Screen.height / 2)));

		return new Rect(Math.Min(left.x, right.x), Math.Min(bottomY, topY), Math.Abs(right.x - left.x), Math.Abs(bottomY - topY));
	}
	
	public static Rect GetScreenBoundsRect(Camera a)
	{
		float minX;
		float minY;
		float maxX;
		float maxY;
		// Projects all four corners and takes the min and max of each axis, giving the
		// axis-aligned grid box that contains the whole view.
		Vector3 bottomLeft = (Vector3)ScreenToGridPosition(a, new Vector2(0f, 0f));
		Vector3 bottomRight = (Vector3)ScreenToGridPosition(a, new Vector2((float)Screen.width, 0f));
		Vector3 topRight = (Vector3)ScreenToGridPosition(a, new Vector2((float)Screen.width, (float)Screen.height));
		Vector3 topLeft = (Vector3)ScreenToGridPosition(a, new Vector2(0f, (float)Screen.height));
		minX = Math.Min(Math.Min(bottomLeft.x, bottomRight.x), Math.Min(topLeft.x, topRight.x));
		minY = Math.Min(Math.Min(bottomLeft.y, bottomRight.y), Math.Min(topLeft.y, topRight.y));
		maxX = Math.Max(Math.Max(bottomLeft.x, bottomRight.x), Math.Max(topLeft.x, topRight.x));
		maxY = Math.Max(Math.Max(bottomLeft.y, bottomRight.y), Math.Max(topLeft.y, topRight.y));

		return new Rect(minX, minY, maxX - minX, maxY - minY);
	}
	
	public static Vector3 GetHorizontalScreenVector(Camera a)
	{
		// Points from the ground under the top-middle of the screen toward the ground under the
		// bottom-middle.
		return ScreenToGround(a, new Vector2((float)(Screen.width / 2), 0f)) - ScreenToGround(a, new Vector2((float)(Screen.width / 2), (float)Screen.height));
	}

	public static Vector3 GetVerticalScreenVector(Camera a)
	{
		// Points from the ground under the right-middle of the screen toward the ground under the
		// left-middle.
		return ScreenToGround(a, new Vector2(0f, (float)(Screen.height / 2))) - ScreenToGround(a, new Vector2((float)Screen.width, (float)(Screen.height / 2)));
	}

	public static Vector3 GetScreenCenter(Camera a)
	{
		return ScreenToGround(a, new Vector2((float)(Screen.width / 2), (float)(Screen.height / 2)));
	}

	public static Vector2 GetScreenCenterGrid(Camera a)
	{
		return WorldToGrid(GetScreenCenter(a));
	}

	public static Vector2 WorldToGrid(Vector3 a)
	{
		// The int cast truncates toward zero. With tileSize 0.15, x = 0.2 gives 1 and x = −0.2
		// gives −1, but both −0.14 and 0.14 give 0, so cell 0 is twice as wide as the others.
		return new Vector2((float)(int)(a.x / tileSize), (float)(int)(a.z / tileSize));
	}

	public static string FormatGridPosition(Vector3 a)
	{
		// Uses the same truncation as WorldToGrid and fills the two cell numbers into
		// Local.GridPositionFormat.
		return string.Format(Local.GridPositionFormat, (int)(a.x / tileSize), (int)(a.z / tileSize));
	}

	public static Vector2 WorldToGridFloat(Vector3 a)
	{
		return new Vector2(a.x / tileSize, a.z / tileSize);
	}
	
	public static Vector3 GridToWorld(Vector2 a)
	{
		// Returns the cell corner on the ground plane; grid (3, 2) with tileSize 0.15 gives (0.45,
		// 0, 0.3). This is the inverse of WorldToGridFloat.
		return new Vector3(a.x * tileSize, 0f, a.y * tileSize);
	}
	
	/// <summary>
	/// d is the origin on the x–z plane and e is the width and depth. Vertices are added in the
	/// order (x, z), (x + w, z), (x, z + h), (x + w, z + h).
	/// </summary>
	public static void AddQuad(List<Vector3> a, List<Vector2> b, List<int> c, Vector2 d, Vector2 e, Rect f)
	{
		a.Add(new Vector3(d.x, 0f, d.y));
		a.Add(new Vector3(d.x + e.x, 0f, d.y));
		a.Add(new Vector3(d.x, 0f, d.y + e.y));
		a.Add(new Vector3(d.x + e.x, 0f, d.y + e.y));

		// Indices are computed after the vertices are added, so Count − 4 is the first new vertex.
		// On empty lists this gives 0, 2, 1 and 2, 3, 1.
		c.Add(a.Count - 4);
		c.Add(a.Count - 2);
		c.Add(a.Count - 3);
		c.Add(a.Count - 2);
		c.Add(a.Count - 1);
		c.Add(a.Count - 3);

		// UVs take the corners of rect f in the same order as the vertices, so the lists stay
		// aligned index by index.
		b.Add(new Vector2(f.xMin, f.yMin));
		b.Add(new Vector2(f.xMax, f.yMin));
		b.Add(new Vector2(f.xMin, f.yMax));
		b.Add(new Vector2(f.xMax, f.yMax));
	}
}
