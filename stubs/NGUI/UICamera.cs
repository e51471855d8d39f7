// Stand-in for the UI toolkit's UICamera: the camera that sends the UI's events, and the event in progress.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public bool isOverUI;
	}

	/// <summary>The UI camera last enabled.</summary>
	public static UICamera current;
	/// <summary>No touch or click is in progress.</summary>
	public static MouseOrTouch currentTouch;
	public static GameObject hoveredObject;
	public static bool isOverUI;

	public static Camera currentCamera
	{
		get { return current != null ? current.GetComponent<Camera>() : null; }
	}

	public static Camera mainCamera
	{
		get { return currentCamera; }
	}

	void OnEnable()
	{
		current = this;
	}
}
