/*
 * Pulses the scale of every non-null, non-Enemy tile in a TileMap between MinScale and MaxScale,
 * one full pulse per Period, and rebuilds the map each frame.
 */
using UnityEngine;
using Mineria.GUI;
using SH.Controller;
using SH.Model;

namespace SH.GUI.Control
{
	public class AttackRange : MonoBehaviour
	{
		#region Class Fields

		
		public Material Grid;
		public TileMap Tiles;
		public float Period = 1.0f;
		public float MinScale = 0.9f;
		public float MaxScale = 1f;
		#endregion Members
		private void Update() {
			if(Tiles != null) {
				int i, j;
				int cycle = (int)(Time.time / Period);
				// cur is the time within the current cycle; the first half scales up and the
				// second half scales back. Example: Period 1, time 3.75 gives cur 0.75, t = 2 −
				// 1.5 = 0.5, scale 0.95.
				float cur = Time.time- Period * cycle;
				float newScale = 1.0f;
				if (cur < Period / 2f) {
					newScale = Mathf.Lerp(MinScale,MaxScale,cur / (Period /2) );
				} else {
					newScale = Mathf.Lerp(MinScale,MaxScale,2- cur / (Period /2));
				}
				for (i = 0; i < Tiles.Width; i++) {
					for (j = 0; j < Tiles.Height; j++) {
						if (Tiles.Tiles[i, j] != null &&  Tiles.Tiles[i, j].TileID != TileType.Enemy) {
							Tiles.Tiles[i, j].Scale = newScale;
						}
					}
				}
				Tiles.UpdateTileMap();
			}
		}
	}
}
