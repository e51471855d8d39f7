using System.IO;
using UnityEngine;

namespace Mineria.Utils
{
	/// <summary>
	/// Take screeenshot.
	/// </summary>
	public class TakeScreeenshot : MonoBehaviour
	{
		private bool _fCapture;

		/// <summary>
		/// Callback sent to all game objects after the camera has rendered.
		/// </summary>
		public void OnPostRender()
		{
			// The flag is set in Update and used here after rendering, because ReadPixels needs a
			// rendered frame.
			if (_fCapture)
			{
				// create a texture 2d that is the size of the screen
				Texture2D tex = new Texture2D(Screen.width, Screen.height);
				
				// take the screenshot
				// note we pass the actual size of the window
				// as it is essentially a rect
				tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
				// Apply must come before encoding so that the pixels read back are uploaded to the
				// texture.
				tex.Apply();
				
				// encode as png
				byte[] bytes = tex.EncodeToPNG();
				Object.Destroy(tex);
				
				// The name uses scaled game time in milliseconds, so two captures at the same
				// Time.time, for example while paused, overwrite each other.
				int time = (int)(Time.time*1000);
				
				string path = Path.Combine(Application.persistentDataPath, string.Format("Screenshot_{0}", time)) + ".png";
				
				File.WriteAllBytes(path, bytes);
				Debug.Log(string.Format("Screenshot saved to {0}", path));
				
				_fCapture = false;
			}
		}

		/// <summary>
		/// Update is called every frame, if the MonoBehaviour is enabled.
		/// </summary>
		private void Update()
		{
			if (Input.GetKeyDown(KeyCode.Space))
			{
				_fCapture = true;
			}
		}
	}
}
