/// <summary>
/// Tracks a building that is upgrading or healing. ReadValue returns the building's
/// GetUpgradeGemCost for the given time, or 0 when the building is neither upgrading nor healing.
/// Complete speeds up the upgrade for Player.Current only in that same state.
/// </summary>
public sealed class UpgradeHealingTracker : ElapsedTimeSource
{
    private Building mFacility;

    public UpgradeHealingTracker(Building value)
    {
        mFacility = value;
    }

    /// <summary>
    /// Gets the remaining seconds.
    /// </summary>
    public override long ReadValue(System.DateTime time)
    {
        long result = 0;
        if (mFacility.IsUpgrading || mFacility.IsHealing)
        {
            result = mFacility.GetUpgradeGemCost(time);
        }

        return result;
    }

    public override void Complete(System.DateTime time)
    {
        if (mFacility.IsUpgrading || mFacility.IsHealing)
        {
            mFacility.SpeedUpUpgrade(Player.Current, time);
        }
    }
}
