/*
 * Component whose only method, Start, is empty.
 */
using UnityEngine;
using Mineria;

namespace SH.Controller
{
	public sealed class DebugExtensions : MonoBehaviour
	{
		#region Methods

		private void Start ()
		{
		}
		
		#endregion Methods
	}
}
