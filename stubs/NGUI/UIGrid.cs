// Stand-in for the UI toolkit's UIGrid: places its active children in cells.
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
	public float cellWidth;
	public float cellHeight;
	/// <summary>Cells in a line before the next one starts; 0 is one endless line.</summary>
	public int maxPerLine;

	/// <summary>Places the active children in order, line by line, from the grid's origin.</summary>
	public void Reposition()
	{
		int index = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf)
			{
				continue;
			}
			int line = maxPerLine > 0 ? index / maxPerLine : 0;
			int cell = maxPerLine > 0 ? index % maxPerLine : index;
			float z = child.localPosition.z;
			child.localPosition = new Vector3(cellWidth * cell, -cellHeight * line, z);
			index++;
		}
	}
}
