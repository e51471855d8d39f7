// Stand-in for the UI toolkit's UIRect: the anchors and alpha of a rectangle on the UI.
using UnityEngine;

public class UIRect : MonoBehaviour
{
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.RoundToInt(absolute);
		}
	}

	public enum AnchorUpdate
	{
		OnEnable,
		OnUpdate,
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();
	public AnchorPoint topAnchor = new AnchorPoint();
	public AnchorUpdate updateAnchors = AnchorUpdate.OnUpdate;

	public virtual float alpha { get; set; } = 1f;

	public bool isAnchored
	{
		get { return leftAnchor.target != null || rightAnchor.target != null || bottomAnchor.target != null || topAnchor.target != null; }
	}

	/// <summary>Nothing is laid out here; the anchors only keep their values.</summary>
	public void ResetAndUpdateAnchors()
	{
	}

	public void SetAnchor(Transform t)
	{
		leftAnchor.target = t;
		rightAnchor.target = t;
		bottomAnchor.target = t;
		topAnchor.target = t;
		leftAnchor.Set(0f, 0f);
		rightAnchor.Set(1f, 0f);
		bottomAnchor.Set(0f, 0f);
		topAnchor.Set(1f, 0f);
	}

	public void SetAnchor(GameObject go, float left, int leftOffset, float bottom, int bottomOffset, float right, int rightOffset, float top, int topOffset)
	{
		Transform t = go != null ? go.transform : null;
		leftAnchor.target = t;
		rightAnchor.target = t;
		bottomAnchor.target = t;
		topAnchor.target = t;
		leftAnchor.Set(left, leftOffset);
		bottomAnchor.Set(bottom, bottomOffset);
		rightAnchor.Set(right, rightOffset);
		topAnchor.Set(top, topOffset);
	}
}
