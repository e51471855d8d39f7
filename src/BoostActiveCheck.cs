/// <summary>
/// Boost check on a building.
/// </summary>
public sealed class BoostActiveCheck : AttackBehavior
{
    /// <summary>
    /// Initializes a new instance of the <see cref="BoostActiveCheck"/> class.
    /// </summary>
    /// <param name="container">Container.</param>
    /// <param name="firstBuilding">First building.</param>
    /// <param name="secondBuilding">Second building.</param>
    /// <param name="isActive">If set to <c>true</c> is active.</param>
    public BoostActiveCheck(CityBase container, Building firstBuilding, Building secondBuilding, bool isActive) : base(container, firstBuilding, secondBuilding, 3, isActive) { }

    /// <summary>
    /// Determines whether the current target is a working building of a matching type.
    /// </summary>
    /// <returns><c>true</c> if it is; otherwise, <c>false</c>.</returns>
    protected override bool IsTargetInRange()
    {
        // Only working buildings of type 7 or 17 count as targets.
        return this.CurrentTarget2 != null && this.CurrentTarget2.IsWorking && (this.CurrentTarget2.BuildingType == 7 || this.CurrentTarget2.BuildingType == 17);
    }
}
