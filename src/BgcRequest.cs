using Mineria.Network;

public sealed class BgcRequest : ServerRequest<LookupRequest, BaseResponse> {
    #region Public Constructors
    /// <summary>
    /// Initializes a new instance of the <see cref="BgcRequest"/> class.
    /// </summary>
    public BgcRequest() : base(228, StringTable.igx(-474687590)) {
    }
    #endregion Public Constructors
}
