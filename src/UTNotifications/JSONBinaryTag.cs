/*
 * Numbers the kinds of JSON node, from Array through FloatValue, as 1 to 7.
 */
using Mineria.Data;

namespace UTNotifications {
	public enum JSONBinaryTag : int {
		Array = 1,
		Class = 2,
		Value = 3,
		IntValue = 4,
		DoubleValue = 5,
		BoolValue = 6,
		FloatValue = 7
	}
}
