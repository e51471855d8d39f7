#nullable disable

  /// <summary>
  /// Command id 141 is sent with the "orders" name.
  /// </summary>
  public sealed class ProtocolCommand141 : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ProtocolCommand141"/> class.
    /// </summary>
    public ProtocolCommand141() : base(141, "orders")
    {
    }
  }
