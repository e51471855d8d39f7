/// <summary>
/// A statistics record type that adds no members to StatisticsRecord.
/// </summary>
public sealed class EmptyHandler : StatisticsRecord
{
}
