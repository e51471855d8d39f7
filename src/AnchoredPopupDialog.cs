/*
 * Builds popup buttons from specs, sizes a background panel around the header title and those
 * buttons, and places the panel beside an anchor rectangle with an arrow sprite pointing at the
 * anchor. CreateButtons produces the widget array that LayoutPopup stacks from the top of the
 * panel. The requested ArrowSide sets the order in which the four placement helpers are tried.
 * Each helper either moves the dialog and arrow and returns true, or changes nothing and returns
 * false. DefaultPosition is the last resort. Anchor and screen values use a screen-size space with
 * its origin at the bottom left; the dialog's localPosition is measured from the screen centre.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Mineria.GUI;

public partial class AnchoredPopupDialog : UIDialog
{
    /// <summary>
    /// Describes one button: ObjectPath is the resource loaded under the parent, OnFound receives
    /// the created object, and OnPressed becomes its click handler. EventName, when set, selects
    /// which event listener the handler goes on.
    /// </summary>
    public sealed class ButtonSpec
    {
        public Action OnPressed;
        public string ObjectPath;
        public string EventName;
        public ValueCallback<GameObject> OnFound;
    }

    /// <summary>
    /// Edge of the panel that carries the arrow, so the panel is tried first on the opposite side
    /// of the anchor; LayoutPopup places only Left, Up, Right and Down.
    /// </summary>
    public enum ArrowSide
    {
        Left,
        Up,
        Right,
        Down,
        None,
        Auto,
        Top,
        Bottom,
        BottomLeft,
        UpperLeft,
        Horizontal,
        HORIZONTAL,
        TOP,
        Double,
        Rectangle,
        CenterControls,
        UseHighlightButtonWidthIfAble
    }


    /// <summary>
    /// A spec whose resource fails to load, or whose object has no UIWidget, is skipped. The
    /// returned array can therefore be shorter than actions, and its indexes need not match the
    /// specs. A null actions array gives an empty array.
    /// </summary>
    public static UIWidget[] CreateButtons(GameObject parent, params ButtonSpec[] actions)
    {
        List<UIWidget> s = new List<UIWidget>();
        if (actions != null)
        {
            for (int i = 0; i < actions.Length; i++)
            {
                GameObject actionObject = ResourceHelper.AddResourceChild(actions[i].ObjectPath, parent);
                if (actionObject == null)
                {
                    continue;
                }
                UIWidget actionButton = actionObject.GetComponent<UIWidget>();
                if (actionButton == null)
                {
                    continue;
                }

                s.Add(actionButton);
                // OnFound runs for every button that was created, even when it has no OnPressed,
                // and always before any click handler is attached.
                if (actions[i].OnFound != null)
                {
                    actions[i].OnFound(actionObject);
                }

                // Copying the delegate into a local means the handler calls the OnPressed value
                // present at this moment; reassigning the spec's field later has no effect on the
                // button.
                Action act = actions[i].OnPressed;
                if (act == null)
                {
                    continue;
                }
                // With no EventName the listener is taken from the button object itself; otherwise
                // the listener obtained through GetEventListener with that name is used.
                if (string.IsNullOrEmpty(actions[i].EventName))
                {
                    actionObject.GetEventListener().onClick = delegate { act(); };
                }
                else
                {
                    actionObject.GetEventListener(actions[i].EventName).onClick = delegate {  act(); };
                }
            }
        }
        return s.ToArray();
    }
    /// <summary>
    /// Reads the same header/title label that LayoutPopup measures, so a message set after layout
    /// is not counted in the panel width.
    /// </summary>
    public string GetMessage()
    {
        return DialogObject.GetChild<UILabel>("header", "title").text;
    }
    public void SetMessage(string message)
    {
        DialogObject.GetChild<UILabel>("header", "title").text = message;
    }
    /// <summary>
    /// Returns the panel's screen-space rectangle after placement. The local named height actually
    /// accumulates the panel width, while contentHeight holds the vertical size. ArrowSide values
    /// other than the four handled cases skip placement and leave the dialog at its current
    /// localPosition.
    /// </summary>
    protected Rect LayoutPopup(Rect anchor, UIWidget[] list, float contentMargin, float buttonMargin, float defaultHeight, float buttonPadding, ArrowSide direction)
    {
        // Dialogs of this dialog's runtime type are closed before measuring begins.
        CloseDialogOfType(GetType());
        float height = DialogObject.GetChild<UILabel>("header", "title").printedSize.x;
        float contentHeight = 80;
        for (int i = 0; i < list.Length; i++)
        {
            contentHeight += list[i].height + buttonPadding;
            height = Math.Max(height, list[i].width + contentMargin + buttonMargin);

           // The collider centre is shifted relative to its current value, so each call to
           // LayoutPopup moves it one more unit along negative z.
           BoxCollider boxC =  list[i].GetComponent<BoxCollider>();
            boxC.center += new Vector3(0, 0, -1);
        }
        contentHeight += 10 + defaultHeight;
        height += 30;
        UIWidget objectWidget = DialogObject.GetChild<UIWidget>("bg_content");
        // Both sizes pass through GeometryUtil.MakeEven. The integer halving used in placement and
        // in the returned rect (width / 2) then loses nothing.
        objectWidget.width = GeometryUtil.MakeEven((int)height);
        objectWidget.height = GeometryUtil.MakeEven((int)contentHeight);
        // Continuing the example: 250/2 - 80 = 45, so the first button is centred at 45-30 = 15
        // and the second at (45-70)-30 = -55. Every button shares the x offset contentMargin -
        // buttonMargin.
        float heightBuff = contentHeight / 2 - 80f;
        for (int i = 0; i < list.Length; i++)
        {
            list[i].transform.localPosition = new Vector3(contentMargin - buttonMargin, heightBuff - list[i].height / 2, 0);
            heightBuff -= list[i].height + buttonPadding;
        }

        Vector2 addition = AppEnvironment.GetManualScreenSize();
        UISprite arrow = DialogObject.GetChild<UISprite>("arrow");

        // Each case tries the opposite side first, then the same side, then the two perpendicular
        // sides, and finally DefaultPosition.
        switch (direction)
        {
            case ArrowSide.Down:
                if (PositionUp(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                if (PositionDown(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                if (PositionLeft(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                if (PositionRight(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                DefaultPosition(anchor, addition, objectWidget, arrow);
                break;
            case ArrowSide.Up:
                if (PositionDown(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                if (PositionUp(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                if (PositionLeft(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                if (PositionRight(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                DefaultPosition(anchor, addition, objectWidget, arrow);
                break;
            case ArrowSide.Right:
                if (PositionLeft(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                if (PositionRight(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                if (PositionUp(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                if (PositionDown(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                DefaultPosition(anchor, addition, objectWidget, arrow);
                break;
            case ArrowSide.Left:
                if (PositionRight(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                if (PositionLeft(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                if (PositionUp(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                if (PositionDown(anchor, addition, objectWidget, arrow))
                {
                    break;
                }
                DefaultPosition(anchor, addition, objectWidget, arrow);
                break;

        }

        // Converts the centred localPosition back to bottom-left screen space by subtracting half
        // the panel and adding half the screen.
        Vector2 game = AppEnvironment.GetManualScreenSize();
        return new Rect(DialogObject.transform.localPosition.x - objectWidget.width / 2 + game.x / 2,
            DialogObject.transform.localPosition.y - objectWidget.height / 2 + game.y / 2, objectWidget.width, objectWidget.height);
    }

    /// <summary>
    /// Fits only if the space above the anchor's top (area.y - anchor.yMax) is at least the panel
    /// height. The panel's bottom edge then sits on anchor.yMax. x follows the anchor centre but is
    /// clamped so the panel stays on screen. Example: screen width 1000, panel 300, anchor centre
    /// 50 gives max(150, 50) - 500 = -350, so the panel covers screen x 0 to 300.
    /// </summary>
    bool PositionUp(Rect anchor, Vector2 area, UIWidget widget, UISprite arrow)
    {
        bool result = false;
        if ((area.y - anchor.yMax) >= widget.height)
        {

            DialogObject.transform.localPosition = new Vector3(
                               Math.Min((area.x - widget.width) / 2, Math.Max((widget.width / 2), anchor.center.x) - area.x / 2),
                               anchor.yMax + widget.height / 2 - area.y / 2
                               , DialogObject.transform.localPosition.z);
            // The arrow x is measured from the panel centre, so it still points at the anchor
            // centre when the clamp has shifted the panel. It sits 12 above the bottom edge and is
            // flipped to point down.
            arrow.transform.localPosition = new Vector3(
                 anchor.center.x - area.x / 2 -
                                           DialogObject.transform.localPosition.x, widget.height / -2 + 12);
            arrow.flip = UIBasicSprite.Flip.Vertically;
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Fits only if the space below the anchor (anchor.yMin) holds the panel height. The panel's
    /// top edge is placed on anchor.yMin, with the same horizontal clamp as PositionUp. The arrow
    /// sits 6 below the top edge.
    /// </summary>
    bool PositionDown(Rect anchor, Vector2 area, UIWidget widget, UISprite arrow)
    {
        bool result = false;
        if (anchor.yMin >= widget.height)
        {

            DialogObject.transform.localPosition = new Vector3(
                               Math.Min((area.x - widget.width) / 2, Math.Max((widget.width / 2), anchor.center.x) - area.x / 2),
                               anchor.yMin - widget.height / 2 - area.y / 2
                               , DialogObject.transform.localPosition.z);
            arrow.transform.localPosition = new Vector3(
                 anchor.center.x - area.x / 2 -
                                           DialogObject.transform.localPosition.x, widget.height / 2 - 6);
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Fits only if the space left of the anchor holds the panel width. The panel's right edge sits
    /// on anchor.xMin and y is clamped to stay on screen. The arrow is on the right edge, rotated
    /// -90 degrees.
    /// </summary>
    bool PositionLeft(Rect anchor, Vector2 area, UIWidget widget, UISprite arrow)
    {
        bool result = false;
        if (anchor.xMin >= widget.width)
        {

            DialogObject.transform.localPosition = new Vector3(
                               anchor.xMin - widget.width / 2 - area.x / 2,
                               Math.Min((area.y - widget.height) / 2, Math.Max((widget.height / 2), anchor.center.y) - area.y / 2)
                               , DialogObject.transform.localPosition.z);
            arrow.transform.localPosition = new Vector3(
                widget.width / 2 - 6, anchor.center.y - area.y / 2 -
                                               DialogObject.transform.localPosition.y);
            arrow.transform.localRotation = Quaternion.Euler(0, 0, -90);
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Fits only if the space right of the anchor holds the panel width. The panel's left edge sits
    /// on anchor.xMax and y is clamped to stay on screen. The arrow is on the left edge, rotated 90
    /// degrees.
    /// </summary>
    bool PositionRight(Rect anchor, Vector2 area, UIWidget widget, UISprite arrow)
    {
        bool result = false;
        if ((area.x - anchor.xMax) >= widget.width)
        {
            DialogObject.transform.localPosition = new Vector3(
                                anchor.xMax + widget.width / 2 - area.x / 2,
                                Math.Min((area.y - widget.height) / 2, Math.Max((widget.height / 2), anchor.center.y) - area.y / 2)
                                , DialogObject.transform.localPosition.z);
            arrow.transform.localPosition = new Vector3(widget.width / -2 + 6, anchor.center.y - area.y / 2 -
                                                        DialogObject.transform.localPosition.y);
            arrow.transform.localRotation = Quaternion.Euler(0, 0, 90);
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Applied without any fit test: the panel's left edge goes 20 right of the anchor centre, and
    /// x is not clamped, so the panel can overlap the anchor or run off the right side. Only y is
    /// clamped.
    /// </summary>
    void DefaultPosition(Rect anchor, Vector2 area, UIWidget widget, UISprite arrow)
    {
        DialogObject.transform.localPosition = new Vector3(
                                anchor.center.x + widget.width / 2 - area.x / 2 + 20,
                                Math.Min((area.y - widget.height) / 2, Math.Max((widget.height / 2), anchor.center.y) - area.y / 2)
                                , DialogObject.transform.localPosition.z);
        arrow.transform.localPosition = new Vector3(widget.width / 2 - 6,
                             anchor.center.y - area.y / 2 - DialogObject.transform.localPosition.y);
        arrow.transform.localRotation = Quaternion.Euler(0, 0, 90);
    }
}
