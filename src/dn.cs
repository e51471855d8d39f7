////////////////////////////////////////////////////////////////////////////////
// Server Request

public sealed class GuildMembersRequest3 : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse>
{
    /// <summary>
    /// Each class here ties a request and response type to a numeric code and a dotted call name,
    /// both handed to the ServerRequest base.
    /// </summary>
    public GuildMembersRequest3() : base(920, @"Player.GetPlayerInfo") { }
}

public sealed class ArmyTrainRequest : ServerRequest<LordInfoRequest, MapCellResponse2>
{
    public ArmyTrainRequest() : base(417, @"Sector.GetArmyInfo") { }
}

public sealed class CityBuildRequest : ServerRequest<ClientInfoRequest, GuildEntriesResponse>
{
    public CityBuildRequest() : base(1103, @"WorldMap.Scout") { }
}
