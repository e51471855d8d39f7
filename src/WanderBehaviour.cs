/*
 * Moves a map unit between buildings. It starts on a random edge point of its home building, walks
 * to random buildings with a 3–5 second idle wait between trips, and sometimes heads home. Once
 * the home trip is chosen, WaitSeconds becomes -1, and CanMove returns false the next time the
 * unit is Idle.
 */
using Mineria.Data;
using UnityEngine;

public sealed class WanderBehaviour : MapUnit
{

    #region Property
    private Building HomeBuilding
    {
        get;
        set;
    }

    private float WaitSeconds
    {
        get;
        set;
    }
    #endregion

    public WanderBehaviour(CityBase city, int id, Building home) :
        base(city, id)
    {
        Point edgePoint = home.GetRandomEdgePoint();
        CurrentPosition.X = (Fix64)edgePoint.X;
        CurrentPosition.Y = (Fix64)edgePoint.Y;
        HomeBuilding = home;
        WaitSeconds = 0;
    }

    public override bool CanMove()
    {
        switch (Action)
        {
            case UnitAction.Idle:
                // A negative wait marks the home trip, so an idle unit in that state reports that
                // it can no longer move.
                if (WaitSeconds < 0)
                {
                    return false;
                }
                if ((System.DateTime.UtcNow - LastActionTime).TotalSeconds >= WaitSeconds)
                {
                    // Random.Range(0, 5) on integers yields 0 to 4, giving a one-in-five chance.
                    // The WaitSeconds > 0 test rules this out for the first decision, so every
                    // unit visits at least one other building first.
                    if (Random.Range(0, 5) == 0 && WaitSeconds > 0)
                    {
                        RepathTo(HomeBuilding);
                        WaitSeconds = -1;
                    }
                    else
                    {
                        RepathTo(MapView.buildings[Random.Range(0, MapView.buildings.Count)]);
                        WaitSeconds = Random.Range(3f, 5f);
                    }
                }
                break;
            case UnitAction.Walk:
                // Moves on to the next waypoint once the game clock reaches the arrival time for
                // the current one.
                if (ArrivalTime <= ServerClock.GetGameTime())
                {
                    AdvanceWaypoint();
                }
                break;
        }
        return true;
    }
}
