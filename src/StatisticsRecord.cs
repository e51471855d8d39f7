/// <summary>
/// A set of numbered counters sent by the server; each is read under its field name.
/// </summary>
public class StatisticsRecord
{
	public long Counter1;
	public long Counter2;
	public long Counter4;
	public long Counter5;
	public long Counter6;
	public long Counter7;
	public long Counter14;
	public long Counter15;
}
