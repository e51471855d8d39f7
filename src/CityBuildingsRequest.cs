/// <summary>
/// Defines a server request that shows no errors.
/// </summary>
public sealed class CityBuildingsRequest : ServerRequest<LordInfoRequest, MapCellResponse2>
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CityBuildingsRequest"/>
    /// class.
    /// </summary>
    public CityBuildingsRequest()
        : base(404, StringTable.igx(-474692674))
    {
        // Errors from this request are not shown to the user.
        SetShowErrors(false);
    }
}
