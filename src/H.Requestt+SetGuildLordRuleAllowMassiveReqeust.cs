/// <summary>
/// Adds no members; it sends a PlayerActionRequest under its own type.
/// </summary>
public sealed class AccountRequestBody : PlayerActionRequest {
    public AccountRequestBody() {}
}
