/*
 * Spawns a prefab showing a text that moves from one local position to another over a duration,
 * fades during the second half and then destroys itself. Show loads and places the instance,
 * attaches this component and primes its timing. It also gathers the TextMesh components on the
 * object and its children and writes the text into each one.
 */
using UnityEngine;
using System.Collections.Generic;
using Mineria.GUI;

namespace SH.GUI.Control
{
	public class FloatingText : MonoBehaviour {
		#region Private Fields

		private Vector3 _startPos;

		private Vector3 _endPos;

		private float _startTime;

		private float _duration;
	
		#endregion Private Fields
	
		private List<TextMesh> _rgText;
		
		#region Public Static Methods
		
		public static FloatingText Show(string prefab, string text, Transform parent, Vector3 startPos, Vector3 endPos,
		                                Vector3 rotate, Vector3 scale, float duration) {
			GameObject obj = ResourceHelper.LoadInstance(prefab);
			obj.transform.parent = parent;
			obj.transform.localPosition = startPos;
			obj.transform.localScale = scale;
			obj.transform.localRotation = Quaternion.Euler(rotate);
			FloatingText comp = obj.AddComponent<FloatingText>();
			comp._startPos = startPos;
			comp._endPos = endPos;
			comp._startTime = Time.time;
			comp._duration = duration;
			comp._rgText = new List<TextMesh>();
			TextMesh[] texts = obj.GetComponents<TextMesh>();
			if (texts != null) {
				comp._rgText.AddRange(texts);
			}
			texts = obj.GetComponentsInChildren<TextMesh>();
			if (texts != null) {
				comp._rgText.AddRange(texts);
			}
			for(int i = 0; i < comp._rgText.Count; i++) {
				comp._rgText[i].text = text;
			}
			return comp;
		}
		
		#endregion Public Static Methods
		
		#region Methods

		void Update() {
			// Once the duration has passed the object is destroyed; with a duration of 0 that
			// happens on the first Update.
			if (_startTime + _duration > Time.time) {
				float factor = (Time.time - _startTime)/ _duration;
				transform.localPosition = Vector3.Lerp(_startPos, _endPos, factor);
				if (factor > 0.5F) {
					for(int i = 0; i < _rgText.Count; i++) {
						Color orignal = _rgText[i].color;
						// Alpha falls linearly from 1 at halfway to 0 at the end; for example,
						// factor 0.75 gives alpha 0.5.
						_rgText[i].color = new Color(orignal.r, orignal.g, orignal.b, (1 - factor) * 2);
					}
				}
			} else {
				this.enabled = false;
				Destroy(gameObject);
			}		
		}
		#endregion Methods
	}
}
