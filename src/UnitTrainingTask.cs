/// <summary>
/// Binds a ProfileUpdateRequest to a PlayerSyncResponse, passing request code 913 and a command
/// name to the base.
/// </summary>
public sealed class UnitTrainingTask : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse> {
	public UnitTrainingTask()
	:base(913, "ConfirmSpeedupOrderCommand") {
	}
}
