/*
 * Draws a grid of line renderers over a map, with each column line bending into a small diamond
 * around every cell whose value is zero. The constructor makes one row line per GetEndIndex and
 * one column line per GetStartIndex under a shared root object, then draws them. SetOrigin shifts
 * the whole grid and redraws. Disposing destroys every line object and then the root.
 */
using Mineria.Data;
using System.Collections.Generic;
using UnityEngine;

public sealed class GridOverlay : DisposableObject
{
	private IPathRoute grid;

	/// <summary>
	/// World size of one cell; line widths and diamond sizes scale with it.
	/// </summary>
	private float cellSize;

	private GameObject root;

	private List<LineRenderer> rowLines;

	private List<LineRenderer> columnLines;

	/// <summary>
	/// Offset of the grid's corner in world units; GetOrigin and SetOrigin convert to and from cell
	/// units, so cellSize 4 and SetOrigin(2, 3) store (8, 0, 12).
	/// </summary>
	private Vector3 origin;

	public GridOverlay(IPathRoute blockedMap, float blockSize)
	{
		grid = blockedMap;
		cellSize = blockSize;
		root = new GameObject(base.GetType().FullName);
		rowLines = new List<LineRenderer>();
		// The line lists are sized only here, so RedrawLines expects the grid's start and end
		// counts not to grow afterwards.
		for (int i = 0; i < grid.GetEndIndex(); i++)
		{
			GameObject gameObject = new GameObject(string.Format("{0}X", i));
			gameObject.transform.parent = root.transform;
			LineRenderer lineRenderer = gameObject.AddComponent<LineRenderer>();
			lineRenderer.SetWidth(cellSize / 20f, cellSize / 20f);
			rowLines.Add(lineRenderer);
		}
		columnLines = new List<LineRenderer>();
		for (int j = 0; j < grid.GetStartIndex(); j++)
		{
			GameObject gameObject2 = new GameObject(string.Format("{0}Y", j));
			gameObject2.transform.parent = root.transform;
			LineRenderer lineRenderer2 = gameObject2.AddComponent<LineRenderer>();
			lineRenderer2.SetWidth(cellSize / 20f, cellSize / 20f);
			columnLines.Add(lineRenderer2);
		}
		RedrawLines();
	}

	public Vector2 GetOrigin()
	{
		return new Vector2(origin.x / cellSize, origin.z / cellSize);
	}

	public void SetOrigin(Vector2 A_0)
	{
		origin = new Vector3(A_0.x * cellSize, 0f, A_0.y * cellSize);
		RedrawLines();
	}

	public void RedrawLines()
	{
		// Each row line runs straight along x across all columns at z = i * cellSize.
		for (int i = 0; i < grid.GetEndIndex(); i++)
		{
			rowLines[i].SetVertexCount(2);
			rowLines[i].SetPosition(0, new Vector3(0f, 0f, (float)i * cellSize) + origin);
			rowLines[i].SetPosition(1, new Vector3((float)grid.GetStartIndex() * cellSize, 0f, (float)i * cellSize) + origin);
		}
		for (int j = 0; j < grid.GetStartIndex(); j++)
		{
			List<Vector3> list = new List<Vector3>();
			list.Add(new Vector3((float)j * cellSize, 0f, 0f) + origin);
			for (int k = 0; k < grid.GetEndIndex(); k++)
			{
				// A zero cell makes the column detour through four points a quarter cell from the
				// cell point and back to the first, drawing a diamond; with cellSize 4 the points
				// lie 1 unit away.
				if (grid.CellValue(j, k) == 0)
				{
					list.Add(new Vector3((float)j * cellSize, 0f, (float)k * cellSize + cellSize / 4f) + origin);
					list.Add(new Vector3((float)j * cellSize - cellSize / 4f, 0f, (float)k * cellSize) + origin);
					list.Add(new Vector3((float)j * cellSize, 0f, (float)k * cellSize - cellSize / 4f) + origin);
					list.Add(new Vector3((float)j * cellSize + cellSize / 4f, 0f, (float)k * cellSize) + origin);
					list.Add(new Vector3((float)j * cellSize, 0f, (float)k * cellSize + cellSize / 4f) + origin);
				}
			}
			// The last point ends the column at the far edge, so the vertex count is 2 plus 5 per
			// zero cell.
			list.Add(new Vector3((float)j * cellSize, 0f, (float)grid.GetEndIndex() * cellSize) + origin);
			columnLines[j].SetVertexCount(list.Count);
			for (int l = 0; l < list.Count; l++)
			{
				columnLines[j].SetPosition(l, list[l]);
			}
		}
	}

	protected override void _DisposeInternal()
	{
		foreach (LineRenderer item in rowLines)
		{
			UnityEngine.Object.Destroy(item.gameObject);
		}
		rowLines.Clear();
		foreach (LineRenderer item2 in columnLines)
		{
			UnityEngine.Object.Destroy(item2.gameObject);
		}
		columnLines.Clear();
		ResourceHelper.DestroyAndClear(ref root);
	}
}
