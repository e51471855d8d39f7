/// <summary>
/// Server request with id 938 that sends a ProfileUpdateRequest and expects a PlayerSyncResponse.
/// </summary>
public sealed class ResourceRequest938 : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse> {
  public ResourceRequest938()
    : base(938, "GetMemberInfoRequest") {
  }
}
