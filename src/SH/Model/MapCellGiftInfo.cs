/*
 * Holds a gift tile's guild and common gift state, as referenced by MapCell.Gift and read by
 * IsNextGiftAvailable. Clone copies the gift items, while MemberwiseClone leaves GuildMemberIDs
 * shared with the original.
 */
using System;

namespace SH.Model
{
    public class MapCellGiftInfo : ICloneable
    {
		[ StringKey( "A" ) ]
        public int GuildGiftID;

	    [ StringKey( "B" ) ]
        public Item GuildGiftItem;
		
		[ StringKey( "D" ) ]
        public Item CommonGiftItem;

	    [ StringKey( "E" ) ]
        public string[] GuildMemberIDs;
		
		[ StringKey( "F" ) ]
        public DateTime NextRefresh;

		[ StringKey( "G" ) ]
        public int Cooldown;

		[ StringKey( "H" ) ]
        public int CommonGiftCollected;

		[ StringKey( "J" ) ]
        public int GuildGiftLevel;
       
	    [ Singleton ]
        public float NextGiftWaitSeconds {
            // Clamped at zero once NextRefresh has passed.
            get { return ( float ) Math.Max( 0d , ( NextRefresh - ServerClock.GetServerNow( ) ).TotalSeconds ); }
        }
        
        public object Clone() {
            MapCellGiftInfo obj = (MapCellGiftInfo) MemberwiseClone();
            if (GuildGiftItem != null) {
                obj.GuildGiftItem = ResourceHelper.CloneValue<Item>(GuildGiftItem);
            }

            if (CommonGiftItem != null) {
                obj.CommonGiftItem = ResourceHelper.CloneValue<Item>(CommonGiftItem);
            }

            return obj;
        }

        /// <summary>
        /// Linear, case-sensitive search of the member IDs. A null list gives false.
        /// </summary>
        public bool IsGuildGiftAvailable( string userID ) {
            bool result = false;
            if( GuildMemberIDs != null ) {
                for( int i = 0 ; i < GuildMemberIDs.Length ; i ++ ) {
                    if( GuildMemberIDs[ i ] == userID ) {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
    }	
}
