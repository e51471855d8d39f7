/*
 * Makes the map camera follow Army while it marches. Once marching stops, Army is cleared and
 * FollowArmy receives null once, after which Update does nothing until a new army is set.
 */
using Mineria.Data;
using SH.Model;
using UnityEngine;

namespace SH.GUI.Control
{
	public class SyncArmyPosition : MonoBehaviour
	{
		#region C'tor / Public properties
		public MapCameraController Controller { get; set;}
		public Army Army { get; set;}
		#endregion
		
		#region Private methods
		private void Update()
		{
			if (Controller != null && Army != null)
			{
				if (!Army.IsMarching) {
					Army = null;
				}
				
				Controller.FollowArmy(Army);
			}
		}
		#endregion
	}
}
