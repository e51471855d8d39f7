/*
 * Numbers the kinds of JSON node 1 to 7, within the Adjust SDK namespace.
 */
using Mineria.Data;

namespace com.adjust.sdk {
    public enum JSONBinaryTag
    {
        Array = 1,
        Class = 2,
        Value = 3,
        IntValue = 4,
        DoubleValue = 5,
        BoolValue = 6,
        FloatValue = 7
    }
}
