/*
 * Map unit that walks from a start position to one side of a target building and plans the route
 * again each time the map view's layout changes. Each plan picks, with even odds, a point offset
 * by half the target's footprint value along Y or along X, pathfinds to it on the map grid and, if
 * found, appends a final waypoint 0.2 further along that axis.
 */
using System;
using Mineria.Data;

public sealed class RoamingMovement : MapUnit {

	private Building mTarget;


	public RoamingMovement(CityBase city, int type, Point position, Building target, int speed)
		: base(city, type) {
		CurrentPosition.X = (Fix64)position.X;
		CurrentPosition.Y = (Fix64)position.Y;
		SpeedOverride = speed;
		mTarget = target;

		MapView.RegisterLayoutChanged(new EventHandler(_OnMapChanged));
		_MoveToTarget();
	}


	public override bool CanMove() {
		// Idle units stop; walking units advance to the next waypoint once the arrival time has
		// passed; other actions return true.
		switch (Action) {
			case UnitAction.Idle:
				return false;
			case UnitAction.Walk:
				if (ArrivalTime <= ServerClock.GetGameTime())
					AdvanceWaypoint();
				break;
		}
		return true;
	}


	protected override void _DisposeInternal() {
		if (MapView != null)
			MapView.UnregisterLayoutChanged(new EventHandler(_OnMapChanged));

		base._DisposeInternal();
	}


	private void _OnMapChanged(object sender, EventArgs e) {
		_MoveToTarget();
	}


	private void _MoveToTarget() {
		if (mTarget == null) return;

		if (UnityEngine.Random.Range(0, 2) == 0) {
			Point point = new Point { X = mTarget.X, Y = mTarget.Y - mTarget.Info.Footprint.Price / 2 };
			if (FindPath(point, MapView.Grid)) {
				Waypoints.Add(new Fix64Point((float)mTarget.X, mTarget.Y - mTarget.Info.Footprint.Price / 2 + 0.2f));
				AdvanceWaypoint();
			}
		} else {
			Point point = new Point { X = mTarget.X - mTarget.Info.Footprint.Price / 2, Y = mTarget.Y };
			if (FindPath(point, MapView.Grid)) {
				Waypoints.Add(new Fix64Point(mTarget.X - mTarget.Info.Footprint.Price / 2 + 0.2f, (float)mTarget.Y));
				AdvanceWaypoint();
			}
		}
	}
}
