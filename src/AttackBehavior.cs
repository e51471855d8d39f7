/*
 * Runs a map unit that leaves a leader building, walks to a target building and attacks it on a
 * timer, then goes back to the leader once the target is dropped. The constructor places the unit
 * on an edge of one of the two buildings, marks the leader as working, subscribes to map layout
 * changes and sets the first target. CanMove steps a state machine over Idle, Walk and Attack.
 * Each branch checks the subclass's IsTargetInRange and then either paths to the target again or,
 * through ClearTarget, back to the leader. When the unit is idle with no target, it clears the
 * leader's working flag and returns false.
 */
using System;
using Mineria.Data;
using UnityEngine;

public abstract 
class AttackBehavior : MapUnit
{
   protected
   Building        Leader;

   protected
   Building        CurrentTarget2;

   protected
   DateTime        LastAttackTime;


   /// <summary>
   /// e picks the spawn point: true starts the unit on a random edge point of the leader b, false
   /// on one of the target c.
   /// </summary>
   public
   AttackBehavior (CityBase a, Building b, Building c, int d, bool e)
      : base (a, 9)
   {
      UnitData  data;

      data           = a.GetTile (9, d);
      MapViewInfo    = data.visual;
      UnitInfo       = data.heroTemplate;

      Point     edge;

      if (e)
      {
         edge = b.GetRandomEdgePoint ();
      }
      else
      {
         edge = c.GetRandomEdgePoint ();
      }

      Point     spawn;

      spawn       = edge;

      CurrentPosition.X  = (Fix64) spawn.X;
      CurrentPosition.Y  = (Fix64) spawn.Y;
      // The leader stays marked as working until CanMove finds the unit idle with no target.
      Leader    = b;
      Leader.IsWorking  = true;

      MapView.RegisterLayoutChanged (new System.EventHandler (_onMapViewChanged));
      SetTarget (c);

      return;
   }

   /// <summary>
   /// LastAttackTime is reset to MinValue, so the first Attack step after arriving fires at once
   /// instead of waiting out a cooldown.
   /// </summary>
   public
   void SetTarget (Building t)
   {
      CurrentTarget2  = t;
      LastAttackTime  = DateTime.MinValue;

      RepathTo (CurrentTarget2);
      return;
   }

   /// <summary>
   /// Dropping the target sends the unit back toward the leader; the next Idle step then sees no
   /// target and stops it.
   /// </summary>
   public
   void ClearTarget ()
   {
      CurrentTarget2 = null;

      RepathTo (Leader);
      return;
   }

   public override
   bool CanMove ()
   {
      switch (Action)
      {
         case UnitAction.Idle:
         {
            if (CurrentTarget2 != null)
            {
               if (IsTargetInRange ())
               {
                  Fix64Point targetPoint = new Fix64Point (CurrentTarget2.X, CurrentTarget2.Y);

                  // Attacks only within 1.5 times the target's Price value, e.g. Price 4 gives a reach
                  // of 6; farther away it paths again.
                  if (Fix64Point.Distance (CurrentPosition, targetPoint) < (Fix64) (CurrentTarget2.Info.Footprint.Price * 1.5))
                  {
                     BeginUpdate ();

                     // Entering Attack stores the target's point as a PositionedEntry in
                     // CurrentTarget, which is separate from the CurrentTarget2 building.
                     _SetProperty<UnitAction> (StringTable.igx (-474640013), ref CurrentAction, UnitAction.Attack);
                     _SetProperty<IPositionable> (StringTable.igx (-474680730), ref CurrentTarget, new PositionedEntry (targetPoint));

                     EndUpdate ();
                  }
                  else
                  {
                     RepathTo (CurrentTarget2);
                  }
               }
               else
               {
                  ClearTarget ();
               }
            }
            else
            {
               // This is the only path on which CanMove returns false.
               Leader.IsWorking  = false;

               return false;
            }
            break;
         }
         case UnitAction.Walk:
         {
            if (CurrentTarget2 != null && !IsTargetInRange ())
            {
               ClearTarget ();
            }
            else if (ArrivalTime <= ServerClock.GetGameTime ())
            {
               // A leg of the walk ends only once ArrivalTime, read against the server game clock,
               // has passed.
               AdvanceWaypoint ();
            }
            break;
         }
         case UnitAction.Attack:
         {
            if (CurrentTarget2 != null)
            {
               if (!IsTargetInRange ())
               {
                  ClearTarget ();
               }
               else if (LastAttackTime.AddMilliseconds (UnitInfo.DefaultAttackInfo.Attack) < DateTime.UtcNow)
               {
                  LastAttackTime = DateTime.UtcNow;
                  Listeners.Invoke (this, null);

                  // Range on ints excludes its upper bound, so this picks from 0 to 9, and about
                  // one attack in ten also paths to the target again.
                  if (UnityEngine.Random.Range (0, 10) == 5)
                  {
                     RepathTo (CurrentTarget2);
                  }
               }
            }
            else
            {
               ClearTarget ();
            }
            break;
         }
      }

      return true;
   }

   /// <summary>
   /// True whenever the subclass's range check fails for the current target.
   /// </summary>
   public bool IsAvailable
   {
      get
      {
         return !IsTargetInRange();
      }
   }

   protected override
   void _DisposeInternal ()
   {
      if (MapView != null)
      {
         MapView.UnregisterLayoutChanged (new System.EventHandler (_onMapViewChanged));
      }

      base._DisposeInternal ();
      return;
   }

   private
   void _onMapViewChanged (object a, EventArgs b)
   {
      if (CurrentTarget2 != null && IsTargetInRange ())
      {
         RepathTo (CurrentTarget2);
      }
      else
      {
         ClearTarget ();
      }
      return;
   }

/// <summary>
/// Every state in CanMove, the layout handler and IsAvailable all depend on this check.
/// </summary>
protected abstract bool IsTargetInRange ();
}
