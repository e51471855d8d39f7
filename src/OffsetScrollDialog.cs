/*
 * Timed event panel that, once constructed, moves two named child objects up by BottomOffset when
 * that offset is positive; a child that is inactive at that moment is left in place.
 */
using Mineria.GUI;
using SH.GUI.Dialog;
using UnityEngine;

using Object = UnityEngine.Object;
using amc = StringTable;

public sealed class OffsetScrollDialog : TimedEventPanel
{
    public OffsetScrollDialog(GameObject a, TabBar switchSpot, UIScrollView scrollView, TimedEvent d, long i) 
        : base(amc.igx(-474639714), a, switchSpot, scrollView, d, i)
    {
        ApplyBottomOffset();
    }

    private void ApplyBottomOffset()
    {
        // A zero or negative offset leaves the layout as it is. The offset runs only once, from
        // the constructor, so a child activated later keeps its original position.
        if (BottomOffset > 0)
        {
            GameObject siegeHorizontal = MineriaExtensions.GetChild(UIObject, amc.igx(-474639513));

            if (siegeHorizontal.activeSelf)
            {
                // Adds to the local y. Example: with BottomOffset 40, a child at y=-200 moves to
                // y=-160.
                siegeHorizontal.transform.localPosition += new Vector3(0, BottomOffset, 0);
            }

            siegeHorizontal = MineriaExtensions.GetChild(UIObject, amc.igx(-474639503));
            if (siegeHorizontal.activeSelf)
            {
                siegeHorizontal.transform.localPosition += new Vector3(0, BottomOffset, 0);
            }
        }
    }
}
