/*
 * Declares a sealed StatisticsRecord subtype that adds no members.
 */
using Mineria.Network;

public sealed class StubRequest : StatisticsRecord
{
}
