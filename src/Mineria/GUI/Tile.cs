/*
 * Holds the drawing parameters of one map cell: atlas index, offset, scale, flips, quarter-turn
 * rotation and tint. Each setter goes through _SetProperty, which raises the dirty flag only when
 * the value actually changes. A new tile starts dirty so that the first TileMap rebuild includes
 * it. TileMap rebuilds only dirty tiles and then calls ClearDirtyFlag.
 */
using UnityEngine;

namespace Mineria.GUI
{
	public class Tile : Mineria.Data.IAssignable {
		private bool _isDirty;
		public bool IsDirty { get { return _isDirty; } }

		public void ClearDirtyFlag() {
			_isDirty = false;
		}
		
		private Vector2 _Offset;
		private byte _TileID;
		private float _Scale;
		private bool _FlipX;
		private bool _FlipY;
		public enum ROTATION {
			ClockWise_0 = 0,
			ClockWise_90,
			ClockWise_180,
			ClockWise_270,
		}
		private ROTATION _Rotation;
		private Color _Color = Color.white;

		public Tile()
		{
			_isDirty = true;
			_Scale = 1f;
		}

		/// <summary>
		/// Compares with Equals, so assigning an equal value, including the exact same float Scale,
		/// leaves the flag as it was.
		/// </summary>
		private void _SetProperty<T>(ref T prop, T val)
		{
			if(prop == null || !prop.Equals(val)) {
				prop = val;
				_isDirty = true;
			}
		}

		public Vector2 Offset {
			get { return _Offset; }
			set { _SetProperty(ref _Offset, value); }
		}
		
		public byte TileID {
			get { return _TileID; }
			set { _SetProperty(ref _TileID, value); }
		}

		public float Scale {
			get { return _Scale; }
			set { _SetProperty(ref _Scale, value); }
		}

		public bool FlipX {
			get { return _FlipX; }
			set { _SetProperty(ref _FlipX, value); }
		}

		public bool FlipY {
			get { return _FlipY; }
			set { _SetProperty(ref _FlipY, value); }
		}

		public ROTATION Rotation {
			get { return _Rotation; }
			set { _SetProperty(ref _Rotation, value); }
		}

		public Color Color {
			get { return _Color; }
			set { _SetProperty(ref _Color, value); }
		}

		#region IAssignable implementation		 
		/// <summary>
		/// Copies through the public setters, so only the fields that differ mark this tile dirty;
		/// an argument that is not a Tile does nothing.
		/// </summary>
		public void Assign (object other)
		{
			var data = other as Tile;
			if(data != null) {
				Offset = data.Offset;
				TileID = data.TileID;
				Scale = data.Scale;
				FlipX = data.FlipX;
				FlipY = data.FlipY;
				Rotation = data.Rotation;
				Color = data.Color;
			}
		}
		#endregion
	}
}
