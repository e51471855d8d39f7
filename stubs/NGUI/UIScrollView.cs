// Stand-in for the UI toolkit's UIScrollView: moves a clipped panel's content; it keeps its position.
using UnityEngine;

public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Horizontal,
		Vertical,
	}

	public Movement movement = Movement.Horizontal;

	Vector3 mMoved;

	public UIPanel panel
	{
		get { return GetComponent<UIPanel>(); }
	}

	/// <summary>Moves the content by the offset, the clip region following the other way.</summary>
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		mMoved += relative;
		UIPanel p = panel;
		if (p != null)
		{
			p.clipOffset -= new Vector2(relative.x, relative.y);
		}
	}

	/// <summary>Takes the content back to where it was before it was moved.</summary>
	public void ResetPosition()
	{
		MoveRelative(Vector3.zero - mMoved);
	}

	/// <summary>Without content bounds there is nothing to restrict.</summary>
	public bool RestrictWithinBounds(bool instant)
	{
		return false;
	}
}
