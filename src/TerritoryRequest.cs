using SH.Model;

/// <summary>
/// Represents a web API call for the quests.
/// </summary>
public sealed class TerritoryRequest : ServerRequest<GiftRequest, HeroLevelUpResponse>
{
    #region Constructors

    /// <summary>
    /// The numeric id and name passed to base identify this call to the server.
    /// </summary>
    public TerritoryRequest()
        : base(1401, StringTable.Get(-474685992))
    {
    }

    #endregion
}
