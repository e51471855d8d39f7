/*
 * Feeds a building's training state to an elapsed-time display. ReadValue reports the gem cost at
 * a given time and Complete recalls all troops, both only while the building is working.
 */
using Mineria.Data;

public sealed class WorkTimerBinding : ElapsedTimeSource
{
    #region Members
    private Building building;
    #endregion

    #region Methods
    public override long ReadValue(System.DateTime time)
    {
        // Returns 0 when the building is not working.
        long result = 0;
        if(building.IsWorking)
        {
            result = building.GetTrainingGemCost(time);
        }
        return result;
    }
    public override void Complete(System.DateTime time)
    {
        if(building.IsWorking)
        {
            building.RecallAllTroops(Player.Current, time);
        }
    }
    #endregion
    #region Constructors
    public WorkTimerBinding(Building target)
    {
        building = target;
    }
    #endregion
}
