/// <summary>
/// Army recall request.
/// </summary>
public sealed class ArmyRecallRequest : ServerRequest<LordInfoRequest, MapCellResponse2>
{
	/// <summary>
	/// Initializes a new instance of the <see cref="ArmyRecallRequest"/> class.
	/// </summary>
	public ArmyRecallRequest()
		: base(415, "NGBRReq")
	{
	}
}
