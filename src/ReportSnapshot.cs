/// <summary>
/// Four public fields, each tagged with a StringKey attribute from A to D.
/// </summary>
public sealed class ReportSnapshot {
	[StringKey("A")]
	public string Name;

	[StringKey("B")]
	public int[] Values;

	[StringKey("C")]
	public int[] Counts;

	[StringKey("D")]
	public System.DateTime Timestamp;

}
