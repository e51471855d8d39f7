/// <summary>
/// A ServerRequest pairing ClientInfoRequest with GuildEntriesResponse, built with the number 1101.
/// </summary>
public sealed class CityUpgradeEndpoint : ServerRequest<ClientInfoRequest, GuildEntriesResponse>
{
    public CityUpgradeEndpoint()
        : base(1101, StringTable.igx(-474690834))
    {
    }
}
