/*
 * Crystal, mithril and gold amounts that Increase and Decrease change in place, with a combined
 * Hash of all three.
 */
using Mineria.Data;

namespace SH.Model
{
    public class ResourceLoot : CloneableObject {
		[ StringKey( "A" ) ]
        public long Crystal = 0;

		[ StringKey( "B" ) ]
        public long Mithril = 0;

		[ StringKey( "C" ) ]
        public long Gold = 0;
       
        public void Increase( ResourceLoot toLoot ) {
            // A null argument leaves the totals unchanged. There is no lower bound, so Decrease
            // can leave negative amounts.
            if( toLoot != null ) {
                Crystal += toLoot.Crystal;
                Mithril += toLoot.Mithril;
                Gold += toLoot.Gold;
            }
        }
		
        public void Decrease( ResourceLoot toLoot ) {
            if( toLoot != null ) {
                Crystal -= toLoot.Crystal;
                Mithril -= toLoot.Mithril;
                Gold -= toLoot.Gold;
            }
        }
		
		public int Hash
		{
			get { return GeometryUtil.HashAll( new object[]{ Crystal ,  Mithril ,  Gold} ) ; }
		}
    }
}
