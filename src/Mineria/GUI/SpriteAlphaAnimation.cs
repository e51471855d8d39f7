/*
 * Makes the sprite's alpha rise linearly from From to To over the first half of each Period, then
 * fall back over the second half, with the phase taken from Time.time modulo Period.
 */
using UnityEngine;

namespace Mineria.GUI
{
	public class SpriteAlphaAnimation : MonoBehaviour {
		private SpriteRenderer _render;

		public float From = 1f;
		public float To = 1f;
		public float Period = 1f;

		void Start () {
			_render = GetComponent<SpriteRenderer>();
		}
		
		void Update () {
			int n = (int)(Time.time / Period);
			float alpha = Time.time - Period * n;

			var color = _render.color;
			if(alpha < (Period/2)) {
				color.a = Mathf.Lerp(From, To, alpha / (Period/2));
			} else {
				color.a = Mathf.Lerp(From, To, 2 - alpha / (Period/2));
			}

			_render.color = color;
		}
	}
}
