// Stand-in for the UI toolkit's UI2DSpriteAnimation: plays frames on a 2D sprite.
using UnityEngine;

public class UI2DSpriteAnimation : MonoBehaviour
{
	/// <summary>No frames are set, so playing shows nothing new.</summary>
	public void Play()
	{
		enabled = true;
	}
}
