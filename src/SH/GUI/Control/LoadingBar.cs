/*
 * Shows loading progress by widening the clip region of a child UIPanel. Setting Progress or
 * Target marks a change and runs Update at once. Update eases progress upward toward Target at
 * Speed per second and maps the result to the clip width. Update calls Start while the panel is
 * missing, so the setters work before Unity has started the component.
 */
using UnityEngine;

namespace SH.GUI.Control
{
	public class LoadingBar:MonoBehaviour
	{
		#region Private Fields
		
		/// <summary>
        /// Running prcoess.
        /// </summary>
        private float _progress;
		
		/// <summary>
		/// Target progress.
		/// </summary>
		private float _target;
		
		/// <summary>
		/// Progress speed
		/// </summary>
		public float Speed;
		
		private float _lastProgressUpdate;
		private float _width;
		
		UIPanel _panel;
		
		bool _isChanged = true;
		
		#endregion Private Fields
		
		#region Properties
		
		public float Progress {
			get { return _progress; }
			set { _progress = value; _isChanged = true; Update(); }
		}
		
		public float Target {
			get { return _target; }
			set { _target = value; _isChanged = true; Update(); }
		}
		
		#endregion Properties
		
		#region Methods
		
		void Start() {
			UIWidget widget = GetComponent<UIWidget>();
			this._width = widget.width;
			this._panel = GetComponentInChildren<UIPanel>();
			// The clip is centred on the widget's left edge, so only half its width overlaps the
			// bar.
			this._panel.baseClipRegion = new Vector4(widget.width / -2, 0f, 0, widget.height);
			_isChanged = true;
		}
		
		
		void Update() {
			if (null == this._panel) {
				Start();
			}
			if (_isChanged) {
				// Restarts the timing on a change so that idle time before a new target doesn't
				// turn into an instant jump.
				_lastProgressUpdate = Time.time;
				_isChanged = false;
			}
			float newProgress = _progress;
			if (this._target > this._progress) {
				// Progress only moves up toward Target at Speed per second from the last update,
				// and never past it.
				newProgress = Mathf.Max(_progress,
				                         Mathf.Min(this._target,
				                                   _progress + Speed * (Time.time - _lastProgressUpdate)));
				_progress = newProgress;
				_lastProgressUpdate = Time.time;
			}
			// Only Update's own easing is monotonic; assigning Progress directly can still lower
			// the bar.
			newProgress = Mathf.Max(0,Mathf.Min(1.0f,newProgress));
			// The clip width is twice the bar width times progress, with a minimum of 1. For
			// example, width 200 at progress 0.5 gives 200, of which 100 is visible.
			newProgress = Mathf.Max(1,Mathf.Ceil(this._width * 2 * newProgress));
			// Reassigns the clip region only when its width actually changes.
			if (this._panel.baseClipRegion.z != newProgress) {
				this._panel.baseClipRegion = new Vector4(this._panel.baseClipRegion.x,
				                                         this._panel.baseClipRegion.y,
				                                         newProgress,
				                                         this._panel.baseClipRegion.w);
			}
		}
		
		#endregion Methods
	}
}
