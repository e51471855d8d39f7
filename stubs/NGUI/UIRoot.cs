// Stand-in for the UI toolkit's UIRoot: how the UI scales to the screen.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	public enum Scaling
	{
		Flexible,
		ConstrainedOnMobiles,
	}

	public Scaling scalingStyle = Scaling.Flexible;
	public int manualHeight;
	public int minimumHeight;
	public int maximumHeight;
}
