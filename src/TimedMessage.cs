/*
 * A message string with its timestamp, serialized under keys A and B.
 */
using System;
using Mineria;
using Mineria.Data;
public sealed class TimedMessage
{
    [StringKey("A")]
    public string Message;
    [StringKey("B")]
    public DateTime Timestamp;
}
