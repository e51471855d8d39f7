/*
 * Marks whether a touch gesture is starting, continuing or stopping.
 */
using Mineria.Data;

namespace Mineria.HumanInput {
	public enum TouchGesturePhase : int {
	    Start,
	    Progress,
	    Stop,
	}
}
