/*
 * An empty MonoBehaviour: attaching it adds no fields or behaviour.
 */
using UnityEngine;

namespace Mineria.Utils
{
	public class DebugLogWindow : MonoBehaviour
	{
	}
}
