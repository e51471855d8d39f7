/*
 * Moves a UI arrow so its tip sits 16 units inside one corner of a target area, turned to face
 * inward, and animates position and rotation over 0.4 seconds with NGUI tweens. A widget target is
 * first turned into a rect in the arrow's parent space and then handled like any other rect.
 */
using Mineria.GUI;
using UnityEngine;

public sealed partial class ArrowPointer : UIControl
{
    /// <summary>
    /// Corner of the target the arrow points from; PointAtRect places the four corners and
    /// Undefine.
    /// </summary>
    public enum PointerSide
    {
        Undefine,
        LeftForward,
        RightForward,
        LeftBackward,
        RightBackward,
        Bottom
    }

    public ArrowPointer(GameObject parent) : base(StringTable.Get(-474650138), parent)
    {
    }

    public void PointAtWidget(GameObject widget, PointerSide side)
    {
        // Bounds are measured relative to the arrow's parent, so the rect is in the same local
        // space as the position tween; the rect is built from the minimum corner and twice the
        // extents, which is the full size.
        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(UIObject.transform.parent, widget.transform);
        PointAtRect(new Rect(bounds.min.x, bounds.min.y, bounds.extents.x * 2.0f, bounds.extents.y * 2.0f), side);
    }

    public void PointAtRect(Rect rect, PointerSide side)
    {
        // Forward corners are at rect.y + rect.height and backward corners at rect.y, inset 16
        // units on both axes. Example: rect (100, 50, 200, 80) with RightForward ends at (284,
        // 114), turned to -45 degrees.
        switch(side)
        {
            case PointerSide.Undefine:
                // With no side given, the arrow keeps its current facing: at or above 180 degrees it
                // goes to the right-forward corner, otherwise to the left-forward corner.
                if(UIObject.transform.localRotation.eulerAngles.z >= 180.0f)
                {
                    // eulerAngles gives z in 0..360, so a previous -45 or -135 reads as 315 or 225
                    // and keeps the right side, while 45 or 135 keeps the left; a backward arrow
                    // is moved to the forward corner on the same side.
                    TweenPosition.Begin(UIObject, 0.4f, new Vector3(rect.x + rect.width - 16.0f, rect.y + rect.height - 16.0f, 0.0f));
                    TweenRotation.Begin(UIObject, 0.4f, Quaternion.Euler(0.0f, 0.0f, -45.0f));
                }
                else
                {
                    TweenPosition.Begin(UIObject, 0.4f, new Vector3(rect.x + 16.0f, rect.y + rect.height - 16.0f, 0.0f));
                    TweenRotation.Begin(UIObject, 0.4f, Quaternion.Euler(0.0f, 0.0f, 45.0f));
                }
                break;
            case PointerSide.LeftForward:
                TweenPosition.Begin(UIObject, 0.4f, new Vector3(rect.x + 16.0f, rect.y + rect.height - 16.0f, 0.0f));
                TweenRotation.Begin(UIObject, 0.4f, Quaternion.Euler(0.0f, 0.0f, 45.0f));
                break;
            case PointerSide.RightForward:
                TweenPosition.Begin(UIObject, 0.4f, new Vector3(rect.x + rect.width - 16.0f, rect.y + rect.height - 16.0f, 0.0f));
                TweenRotation.Begin(UIObject, 0.4f, Quaternion.Euler(0.0f, 0.0f, -45.0f));
                break;
            case PointerSide.LeftBackward:
                TweenPosition.Begin(UIObject, 0.4f, new Vector3(rect.x + 16.0f, rect.y + 16.0f, 0.0f));
                TweenRotation.Begin(UIObject, 0.4f, Quaternion.Euler(0.0f, 0.0f, 135.0f));
                break;
            case PointerSide.RightBackward:
                TweenPosition.Begin(UIObject, 0.4f, new Vector3(rect.x + rect.width - 16.0f, rect.y + 16.0f, 0.0f));
                TweenRotation.Begin(UIObject, 0.4f, Quaternion.Euler(0.0f, 0.0f, -135.0f));
                break;
        }
    }
}
