/// <summary>
/// Pairs a PlayerActionRequest body with a CityOverviewResponse reply, using base number 128.
/// </summary>
public sealed class SkillTable : ServerRequest<PlayerActionRequest, CityOverviewResponse> {
    public SkillTable() : base(128, StringTable.igx(-474693454)) {}
}
