/*
 * Draws a march trail as a strip of textured quads from a source grid cell toward a target. The
 * strip is clipped to the cells inside ViewRect, and its alpha can fade along its length. An
 * optional pointer at the target shows an emblem or a faction sprite. SetDirection and a change of
 * ViewRect rebuild everything through _UpdateMarchDirection, while Faction and CoA only refresh
 * the pointer icon. Start schedules UpdateMarchAnimation every 0.05 s, which slides the quads' u
 * coordinates in a loop lasting _stepSpeed seconds.
 */
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;

namespace SH.GUI.Control
{
	public class MarchDirection : MonoBehaviour
	{
		#region Public vars
		/// <summary>
		/// Given to the MeshRenderer only on the first build; changing it later does not reach the
		/// renderer.
		/// </summary>
		public Material ArrowMaterial;
		#endregion
		
		#region Private vars
		MarkerPrefabHost _coaControl;
		Emblem _coa;
		/// <summary>
		/// _startIndex and _stopIndex form the inclusive range of visible step indices.
		/// _UpdateMarchDirection writes them and _UpdateUV reads them to address the quads.
		/// </summary>
		int _startIndex;
		int _stopIndex;
		/// <summary>
		/// The sign picks the scan: positive caps a forward scan from the source, negative scans
		/// back from the target end, and zero scans the whole line.
		/// </summary>
		int _length;
		float _lastReset;
		Vector2 _source;
		Vector2 _target;
		MeshFilter _meshArrow;
		GameObject _targetAnim;
		Rectangle _viewRect = null;
		#endregion
		
		#region Private vars with defaults
		/// <summary>
		/// x is the opacity at the source end and y at the far end, both on a 0..1 scale that is
		/// multiplied by 255.
		/// </summary>
		Vector2 _alpha = Vector2.one;
		float _stepWidth = 0.08f;
		float _stepHeight = 0.035f;
		float _stepSpeed = 4f;
		float _fadeThreshold = 0.5f;
		Color32 _color = Color.white;
		/// <summary>
		/// -1 means no faction; with no CoA either, _UpdateFactionIcon hides the pointer.
		/// </summary>
		int _faction = -1;
		#endregion
		
		#region Public properties
		public Vector2 Alpha
		{
			get { return _alpha; }
			set { _alpha = value; }
		}
		
		public float StepWidth
		{
			get { return _stepWidth; }
			set { _stepWidth = value; }
		}
		
		public float StepHeight
		{
			get { return _stepHeight; }
			set { _stepHeight = value; }
		}
		
		public float StepSpeed
		{
			get { return _stepSpeed; }
			set { _stepSpeed = value; }
		}
		
		public float FadeThreshold
		{
			get { return _fadeThreshold; }
			set { _fadeThreshold = value; }
		}
		
		public Color32 TrailColor
		{
			get { return _color; }
			set { _color = value; }
		}
		
		public int Faction
		{
			get { return _faction; }
			set {
				_faction = value;
				_UpdateFactionIcon();
			}
		}

		public Emblem CoA {
			get { return _coa; }
			set {
				_coa = value;
				_UpdateFactionIcon();
			}
		}
		#endregion
		
		#region Public methods
		/// <summary>
		/// Nothing is drawn until ViewRect is set as well, because the rebuild skips a null view.
		/// </summary>
		public void SetDirection(Vector2 source, Vector2 target, int length)
		{
			_source = source;
			_target = target;
			_length = length;
			
			_UpdateMarchDirection();
		}
		
		public Rectangle ViewRect
		{
			get { return _viewRect; }
			set {
				// Assigning the value already held does nothing; anything else rebuilds the trail
				// against the new view.
				if (_viewRect != value) {	
					_viewRect = value;
					_UpdateMarchDirection();
				}
			}
		}

		#endregion

		#region Private methods
		private void _UpdateMarchDirection()
		{
			// Sits at the source tile's centre, raised 0.01 above the ground; the quads extend
			// from here along local x.
			transform.localPosition = ScreenGeometry.GridToWorld(_source) + new Vector3(0.5f * ScreenGeometry.tileSize, 0.01f, 0.5f * ScreenGeometry.tileSize);
			
			float distance = Vector3.Distance(ScreenGeometry.GridToWorld(_source), ScreenGeometry.GridToWorld(_target));
			if (distance > 0 && _viewRect != null)
			{
				gameObject.transform.localRotation = Quaternion.Euler(0f, GeometryUtil.SignedAngle(_source - _target) - 45, 0);
				
				// Counts whole steps, truncated: a distance of 1.0 with width 0.08 gives 12 steps
				// and drops the last 0.04.
				int steps = (int)(distance / _stepWidth);
				// Seeded inverted so that any visible step lowers the start and raises the stop.
				// With one or more steps and none visible, the count below ends up zero or less
				// and no mesh is built.
				_startIndex = steps;
				_stopIndex = 0;
				
				#region Find and store view bounds
				if (_length >= 0)
				{
					for (int i = 0; i < steps; i++)
					{
						var point = ScreenGeometry.WorldToGrid(transform.TransformPoint(i * _stepWidth, 0, 0));
						if (_viewRect.Contains(point))
						{
							_startIndex = System.Math.Min(i, _startIndex);
							_stopIndex = System.Math.Max(i, _stopIndex);
						}
						
						// A positive length stops after testing step length + 1, so only steps
						// near the source are kept.
						if (_length > 0 && i > _length) {
							break;
						}
					}
				}
				else
				{
					for (int i = steps; i > 0; i--)
					{
						var point = ScreenGeometry.WorldToGrid(transform.TransformPoint((i - 1) * _stepWidth, 0, 0));
						if (_viewRect.Contains(point))
						{
							_startIndex = System.Math.Min(i - 1, _startIndex);
							_stopIndex = System.Math.Max(i - 1, _stopIndex);
						}
	
						// With 12 steps and length -3, the break comes at i 8 after testing
						// indices 11 down to 7, keeping the steps nearest the target.
						if (_length < 0 && i - steps < _length) {
							break;
						}
					}
				}
				#endregion
				
				#region Target animation
				// The old pointer and its emblem host are dropped on every rebuild.
				ResourceHelper.DestroyAndClear(ref _targetAnim);
				_coaControl = null;
				
				// The pointer appears only when the trail is not capped from the source side and
				// the target cell is in view.
				if (_length <= 0 && _viewRect.Contains(_target))
				{
					_targetAnim = ResourceHelper.LoadInstance("Prefabs/GUI/control/PointerShadow");
					_targetAnim.transform.localPosition += ScreenGeometry.GridToWorld(_target) + new Vector3(0.5f * ScreenGeometry.tileSize, 0.01f, 0.5f * ScreenGeometry.tileSize);
					// Assigning parent keeps the world position, so the offset above is preserved.
					_targetAnim.transform.parent = transform;
					
					// Run again because the new pointer did not exist when Faction or CoA were
					// last set.
					_UpdateFactionIcon();
				}
				#endregion
				
				// From here steps is the visible quad count; each quad takes four vertices and six
				// triangle indices.
				steps = _stopIndex - _startIndex + 1;
				if (steps > 0)
				{
					var vertices = new Vector3[steps * 4];
					var uv = new Vector2[steps * 4];
					var colors = new Color32[steps * 4];
					var rgTris = new int[steps * 6];
					
					#region Build meshes
					for (int i = _startIndex; i <= _stopIndex; i++)
					{
						int jLocalStep = i - _startIndex;

						#region Vertices
						// In local space x spans this step's slice and z is centred on the line,
						// giving a total width of _stepHeight.
						vertices[jLocalStep * 4 + 0] = new Vector3(i * _stepWidth, 0, _stepHeight / -2);
						vertices[jLocalStep * 4 + 1] = new Vector3((i + 1) * _stepWidth, 0, _stepHeight / -2);
						vertices[jLocalStep * 4 + 2] = new Vector3(i * _stepWidth, 0f, _stepHeight / 2);
						vertices[jLocalStep * 4 + 3] = new Vector3((i + 1) * _stepWidth, 0, _stepHeight / 2);
						#endregion

						#region Triangles
						var rgTri = jLocalStep * 6;
						rgTris[rgTri + 0] = jLocalStep * 4 + 0;
						rgTris[rgTri + 1] = jLocalStep * 4 + 2;
						rgTris[rgTri + 2] = jLocalStep * 4 + 1;
						rgTris[rgTri + 3] = jLocalStep * 4 + 2;
						rgTris[rgTri + 4] = jLocalStep * 4 + 3;
						rgTris[rgTri + 5] = jLocalStep * 4 + 1;
						#endregion

						#region UV
						// The v range is centred on 0.5 and sized by the quad's aspect: 0.035 /
						// 0.08 = 0.4375 gives v from 0.28125 to 0.71875. _UpdateUV replaces the u
						// values set here.
						uv[jLocalStep * 4 + 0] = new Vector2(0f, (1 - _stepHeight / _stepWidth) / 2);
						uv[jLocalStep * 4 + 1] = new Vector2(1f, (1 - _stepHeight / _stepWidth) / 2);
						uv[jLocalStep * 4 + 2] = new Vector2(0f, (1 + _stepHeight / _stepWidth) / 2);
						uv[jLocalStep * 4 + 3] = new Vector2(1f, (1 + _stepHeight / _stepWidth) / 2);
						#endregion

						#region Colors
						// When both ends are equal, the trail stays fully opaque whatever that
						// value is.
						byte alpha = 255;
						if (_alpha.x != _alpha.y)
						{
							if (_fadeThreshold < 1)
							{
								// Fading out: steps before the threshold fraction stay opaque and
								// the rest lerp from x to y. With 10 steps and threshold 0.5, step
								// 6 gets t = (6 - 5) / 5 = 0.2.
								if (_alpha.x > _alpha.y)
								{
									if (jLocalStep > steps * _fadeThreshold) {
										alpha = (byte)(Mathf.Lerp(_alpha.x, _alpha.y, (float)(jLocalStep - steps * _fadeThreshold) / (float)(steps * (1f - _fadeThreshold))) * 255f);
									}
								}
								else
								{
									// Fading in: the first (1 - threshold) fraction lerps from x
									// to y, and the rest stays opaque.
									if (jLocalStep < steps * (1f - _fadeThreshold)) {
										alpha = (byte)(Mathf.Lerp(_alpha.x, _alpha.y, (float)jLocalStep / (float)(steps * (1f - _fadeThreshold))) * 255f);
									}
								}
							}
							else
							{
								alpha = (byte)(Mathf.Lerp(_alpha.x, _alpha.y, (float)jLocalStep / (float)steps) * 255f);
							}
						}
						
						colors[jLocalStep * 4 + 0] = colors[jLocalStep * 4 + 1] = colors[jLocalStep * 4 + 2] = colors[jLocalStep * 4 + 3] = new Color32(_color.r, _color.g, _color.b, alpha);
						#endregion
					}
					#endregion

					#region Assign meshes & matching new mesh with material
					// The replaced mesh is held so it can be destroyed once the new one is
					// assigned; meshes created in code are not released just by dropping
					// references.
					Mesh oldMesh = _meshArrow != null ? _meshArrow.sharedMesh : null;
					if (_meshArrow == null)
					{
						_meshArrow = GetComponent<MeshFilter>();
						if (_meshArrow == null) {
							_meshArrow = gameObject.AddComponent<MeshFilter>();
						}

						MeshRenderer renderer = GetComponent<MeshRenderer>();
						if (renderer == null) {
							renderer = gameObject.AddComponent<MeshRenderer>();
						}
						renderer.sharedMaterial = this.ArrowMaterial;
						renderer.sortingLayerName = "Layer Control";
					}
					_meshArrow.mesh = new Mesh 
					{
						vertices = vertices,
						uv = _UpdateUV(uv),
						triangles = rgTris,
						colors32 = colors
					};
					_meshArrow.mesh.RecalculateNormals();
					if (oldMesh != null) {
						Destroy(oldMesh);
					}
					#endregion
				}
			}
		}
		
		private void Start()
		{
			if (GameSettings.EnableAnimations) {
				InvokeRepeating("UpdateMarchAnimation", 0f, 0.05f);
			}
		}
		
		private void OnDestroy()
		{
			CancelInvoke("UpdateMarchAnimation");
		}

		private void UpdateMarchAnimation()
		{			
			// Restarts the cycle after _stepSpeed seconds so the phase used by _UpdateUV stays
			// within 0..1.
			if (Time.time > _lastReset + _stepSpeed) {
				_lastReset = Time.time;
			}
			
			if (_meshArrow != null && _meshArrow.mesh != null) {
				// Mesh.uv returns a copy, so the shifted array must be assigned back.
				_meshArrow.mesh.uv = _UpdateUV(_meshArrow.mesh.uv);
			}
		}
		
		private void _UpdateFactionIcon()
		{
			// Lays the pointer mesh flat along the trail's rotation, then picks its icon. An
			// emblem wins over a faction index, and with neither the pointer is hidden.
			if (_targetAnim != null)
			{
				var pointer = _targetAnim.GetChild("PointerMesh");
				if (pointer != null)
				{
					pointer.SetActive(true);
					pointer.transform.rotation = transform.rotation;
					pointer.transform.Rotate(new Vector3(90, 0, -90));
					pointer.transform.position += new Vector3(0f, -0.02f, 0f);
					
					var icon = pointer.GetChild<UISpriteArray>("PointerIcon");
					if (icon != null)
					{
						if (this.CoA != null)
						{
							icon.GetComponent<SpriteRenderer>().enabled = false;
							if (_coaControl == null) {
								_coaControl = new MarkerPrefabHost(icon.transform);
							}
							_coaControl.GetRootObject().transform.localScale = Vector3.one * 0.3f;
							_coaControl.SetStyle(this.CoA);
						}
						else if (this.Faction != -1)
						{
							icon.GetComponent<SpriteRenderer>().enabled = true;
							icon.Index = this.Faction;
						}
						else {
							pointer.SetActive(false);
						}
					}
				}
			}
		}
		
		private Vector2[] _UpdateUV(Vector2[] rgUV)
		{
			// Rewrites only u: left edges get 1 - t and right edges 2 - t, where t = (Time.time -
			// _lastReset) / _stepSpeed. At t 0.25 a quad samples u 0.75 to 1.75, so the pattern
			// slides one texture width per cycle.
			for (int i = _startIndex; i <= _stopIndex; i++)
			{
				int localStep = (i - _startIndex) * 4;
				
				// Skips quads whose four entries are not in the array.
				if (rgUV.Length > localStep + 3)
				{
					rgUV[localStep].x = rgUV[localStep + 2].x = 1f - ((Time.time - _lastReset) / _stepSpeed);
					rgUV[localStep + 1].x = rgUV[localStep + 3].x = 2f - ((Time.time - _lastReset) / _stepSpeed);
				}
			}
			return rgUV;
		}
		#endregion
	}
}
