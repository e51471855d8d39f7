#nullable disable

  /// <summary>
  /// Command id 106 is sent with the "households" name.
  /// </summary>
  public sealed class ProtocolCommand106 : ServerRequest<PlayerActionRequest, CityOverviewResponse>
  {
    /// <summary>
    /// Initializes a new instance of the <see cref="ProtocolCommand106"/> class.
    /// </summary>
    public ProtocolCommand106() : base(106, "households")
    {
    }
  }
