// Stand-in for the UniWebView plugin's web view: a device part, so no page loads and nothing shows.
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	public string url;
	public bool autoShowWhenLoadComplete;
	public UniWebViewEdgeInsets insets;

	public void SetBackgroundColor(Color color)
	{
	}

	public void Load()
	{
	}

	public void Hide()
	{
	}
}
