/*
 * Resource stock of a cell. Production is scaled per hour, and accumulation is capped by both
 * stock and capacity.
 */
using System;
using Mineria.Data;

namespace SH.Model
{
    public class ResourceInfo : ObservableEntity {
		[ StringKey( "A" ) ]
        public long Inventory;
		
		[ StringKey( "B" ) ]
        public long Capacity;

		[ StringKey( "D" ) ]
        public long Production;

		[ StringKey( "E" ) ]
        public DateTime LastHarvest;
       
        [ Singleton ]
        public long HarvestCapacity {
            get { return Math.Min( Inventory , Capacity ); }
        }

        [ Singleton ]
        public float CalculateAccumulatedResource() {
            // Elapsed seconds times Production/3600, capped by the smaller of Capacity and
            // Inventory. Production 3600 over 30 minutes gives 1800, which a capacity of 1000 cuts
            // to 1000.
            return Math.Min( Math.Min( Capacity, Inventory ), ( float ) ( ServerClock.GetServerNow( ) - LastHarvest).TotalSeconds * ( float ) Production / 3600f );
        }
    }	
}
