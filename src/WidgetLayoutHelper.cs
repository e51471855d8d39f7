/*
 * Static helpers for NGUI widget hierarchies. They reapply anchors, set anchor update modes, space
 * sibling widgets along x, fit a widget to its children, snap labels and simple sprites to whole
 * screen pixels, anchor a widget to fill its parent, refresh auto-sized box colliders and scale a
 * layout by a factor. SnapLabelsToPixels, UpdateBoxColliders and ScaleLayout walk every descendant
 * through the transform tree, while the anchor helpers rely on GetComponentsInChildren.
 * ScaleLayout hands each component type to a matching private Multiply overload.
 */
using UnityEngine;
using System.Collections.Generic;

public sealed class WidgetLayoutHelper
{
    #region Anchor Changes

    public static void SetAnchorUpdateMode(GameObject target, UIRect.AnchorUpdate updateAnchors)
    {
        // Anchors are reapplied before the update mode changes, and label snapping runs last.
        ResetAnchors(target);
        SetRectsAnchorUpdateMode(target.GetComponents<UIRect>(), updateAnchors);
        // Unity's GetComponentsInChildren also returns the target's own components and by default
        // skips inactive descendants, so the target's rects are set by both calls and inactive
        // children are left as they are.
        SetRectsAnchorUpdateMode(target.GetComponentsInChildren<UIRect>(), updateAnchors);
        SnapLabelsToPixels(target.transform);
    }

    public static void SetRectsAnchorUpdateMode(UIRect[] rects, UIRect.AnchorUpdate updateAnchors)
    {
        if (rects != null)
        {
            for (int i = 0; i < rects.Length; ++i)
            {
                rects[i].updateAnchors = updateAnchors;
            }
        }
    }

    #endregion

    #region UIRect Resets

    public static void ResetAnchors(GameObject target)
    {
        ResetRectAnchors(target.GetComponents<UIRect>());
        // As in SetAnchorUpdateMode, the target's own rects are reset by both calls.
        ResetRectAnchors(target.GetComponentsInChildren<UIRect>());
    }

    public static void ResetRectAnchors(UIRect[] rects)
    {
        if (rects != null)
        {
            for (int i = 0; i < rects.Length; ++i)
            {
                rects[i].ResetAndUpdateAnchors();
            }
        }
    }

    #endregion

    #region UIWidget Separations

    public static void SpaceChildrenHorizontally(GameObject parent, float padding)
    {
        List<UIWidget> children = new List<UIWidget>();
        // Only direct children that have a UIWidget are spaced; deeper descendants and children
        // without one are ignored.
        for (int i = 0; i < parent.transform.childCount; i++)
        {
            Transform child = parent.transform.GetChild(i);
            var widget = child.GetComponent<UIWidget>();
            if (widget != null)
            {
                children.Add(widget);
            }
        }

        // Children are ordered by their current local x, so the leftmost one keeps its position
        // and the rest are placed after it in that order.
        children.Sort(SeparatingCompare);
        if (children.Count > 0)
        {
            for (int i = 1; i < children.Count; i++)
            {
                var previous = children[i - 1];
                // Right edge of the previous widget plus padding, from its pivot and x scale. For
                // example, at x 0 with pivot 0.5, width 100 and scale 1, the edge is 50, and
                // padding 10 makes it 60.
                var maxTop = previous.transform.localPosition.x + ( ( 1f - previous.pivotOffset.x ) * ( previous.width * previous.transform.localScale.x ) ) + padding;

                var new_position = children[i].transform.localPosition;
                // The next widget is placed so its left edge lands on that value; width 40 with
                // pivot 0.5 puts its x at 80.
                new_position.x = maxTop + children[i].width * children[i].pivotOffset.x * children[i].transform.localScale.x;
                children[i].transform.localPosition = new_position;
            }
        }
    }

    /// <summary>
    /// Fits the widget's width to its widest child widget (a label by its printed width) plus
    /// padding on each side.
    /// </summary>
    public static void AdjustWidth(GameObject target, float padding)
    {
        UIWidget widget = target.GetComponent<UIWidget>();
        if (widget != null)
        {
            float width = 0;
            foreach (UIWidget child in target.GetComponentsInChildren<UIWidget>())
            {
                // GetComponentsInChildren includes the target's own widget, which is skipped so
                // its current width does not count.
                if (child != widget)
                {
                    UILabel label = child as UILabel;
                    width = Mathf.Max(width, label != null ? label.printedSize.x : child.width);
                }
            }
            // The result is truncated, so a widest child of 95.6 with padding 4 gives 103.
            widget.width = (int)(width + padding * 2);
        }
    }

    #endregion

    #region Separating Comparer

    public static void SnapLabelsToPixels(Transform transform)
    {
        // Only labels and Simple-type sprites are moved, and only while UICamera.currentCamera is
        // set; children are visited either way.
        if (transform != null && UICamera.currentCamera)
        {
            bool shouldAdjust = transform.GetComponent<UILabel>() != null;
            if (!shouldAdjust)
            {
                var bs = transform.GetComponent<UISprite>();
                shouldAdjust = (bs != null && bs.type == UIBasicSprite.Type.Simple);
            }

            if (shouldAdjust)
            {
                Vector3 vector = UICamera.currentCamera.WorldToScreenPoint(transform.position);
                // The fractional part of the screen position is subtracted from the local position
                // when it exceeds 0.01; a screen x of 100.4 moves the object 0.4 left in local
                // units.
                float num = vector.x - Mathf.Round(vector.x);
                if (Mathf.Abs(num) > 0.01f)
                {
                    transform.localPosition -= new Vector3(num, 0f, 0f);
                }

                num = vector.y - Mathf.Round(vector.y);
                if (Mathf.Abs(num) > 0.01f)
                {
                    transform.localPosition -= new Vector3(0f, num, 0f);
                }
            }
        }

        for (int i = 0; i < transform.childCount; i++)
        {
            SnapLabelsToPixels(transform.GetChild(i));
        }
    }

    public static void StretchToParentAnchors(GameObject gameObject)
    {
        AnchorWidgetToTransform(gameObject.transform.parent, gameObject);
    }

    public static void AnchorWidgetToTransform(Transform parent, GameObject child)
    {
        UIWidget widget = child.GetComponent<UIWidget>();
        if (widget != null)
        {
            // Relative points 0 and 1 with zero absolute offsets make the widget cover the parent
            // exactly, and the following reset applies that.
            widget.bottomAnchor.target = parent;
            widget.leftAnchor.target = parent;
            widget.rightAnchor.target = parent;
            widget.topAnchor.target = parent;

            widget.bottomAnchor.Set(0f, 0f);
            widget.leftAnchor.Set(0f, 0f);
            widget.rightAnchor.Set(1f, 0f);
            widget.topAnchor.Set(1f, 0f);
            ResetAnchors(widget.gameObject);
        }
    }

    public static bool UpdateBoxColliders(GameObject gameObject)
    {
        bool updateBoxColliders = false;
        if ((bool)gameObject)
        {
            if (gameObject.layer == LayerMask.NameToLayer("GUI"))
            {
                UIWidget bSprite = gameObject.GetComponent<UIWidget>();
                BoxCollider bCollider = gameObject.GetComponent<BoxCollider>();
                if (bSprite != null && bCollider != null && bSprite.autoResizeBoxCollider)
                {
                    // Only widgets with autoResizeBoxCollider whose width or height differs from
                    // the collider's x or y size are updated through NGUITools.
                    if (bSprite.width != bCollider.size.x || bSprite.height != bCollider.size.y)
                    {
                        NGUITools.UpdateWidgetCollider(gameObject);
                        updateBoxColliders = true;
                    }
                }
            }

            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                // The |= lets every child be visited and makes the result true if any collider in
                // the subtree was resized.
                updateBoxColliders |= UpdateBoxColliders(gameObject.transform.GetChild(i).gameObject);
            }
        }

        return updateBoxColliders;
    }

    public static void ScaleLayout(GameObject gameObject, float scaleFactor)
    {
        if ((bool)gameObject)
        {
            if (gameObject.layer == LayerMask.NameToLayer("GUI"))
            {
                // Only GUI-layer objects are scaled, but the recursion below still enters children
                // on any layer, and the position's z is left unchanged.
                gameObject.transform.localPosition = Multiply(gameObject.transform.localPosition, scaleFactor);

                // Labels and other UIWidget subclasses are handled by the UIWidget pass.
                Multiply<UIWidget>(gameObject, scaleFactor);
                Multiply<UIGrid>(gameObject, scaleFactor);
                Multiply<UIPanel>(gameObject, scaleFactor);
                Multiply<Mineria.GUI.UIPrefabLoader>(gameObject, scaleFactor);
                Multiply<BoxCollider>(gameObject, scaleFactor);
                Multiply<Mineria.GUI.VirtualizedListView>(gameObject, scaleFactor);
                Multiply<Mineria.GUI.VirtualizedListView2>(gameObject, scaleFactor);
            }

            for (int i = 0; i < gameObject.transform.childCount; i++)
            {
                ScaleLayout(gameObject.transform.GetChild(i).gameObject, scaleFactor);
            }
        }
    }

    private static void Multiply<T>(GameObject gameObject, float factor) where T : UnityEngine.Component
    {
        T[] cps = gameObject.GetComponents<T>();
        if (cps != null)
        {
            for (int i = 0; i < cps.Length; i++)
            {
                // The runtime type picks the overload; a component matching none of these checks
                // is left unchanged.
                if (cps[i] is UIWidget)
                {
                    Multiply(cps[i] as UIWidget, factor);
                }
                else if (cps[i] is UIGrid)
                {
                    Multiply(cps[i] as UIGrid, factor);
                }
                else if (cps[i] is UIPanel)
                {
                    Multiply(cps[i] as UIPanel, factor);
                }
                else if (cps[i] is BoxCollider)
                {
                    Multiply(cps[i] as BoxCollider, factor);
                }
                else if (cps[i] is Mineria.GUI.UIPrefabLoader)
                {
                    Multiply(cps[i] as Mineria.GUI.UIPrefabLoader, factor);
                }
                else if (cps[i] is Mineria.GUI.VirtualizedListView)
                {
                    Multiply(cps[i] as Mineria.GUI.VirtualizedListView, factor);
                }
                else if (cps[i] is Mineria.GUI.VirtualizedListView2)
                {
                    Multiply(cps[i] as Mineria.GUI.VirtualizedListView2, factor);
                }
            }
        }
    }

    private static void Multiply(BoxCollider bc, float factor)
    {
        UIWidget w = bc.GetComponent<UIWidget>();
        // A collider whose widget auto-resizes it is left alone, since its size follows the
        // widget.
        if (w == null || (!w.autoResizeBoxCollider))
        {
            bc.size *= factor;
            bc.center *= factor;   
        }
    }

    private static void Multiply(UIGrid grid, float factor)
    {
        grid.cellWidth *= factor;
        grid.cellHeight *= factor;
    }

    private static void Multiply(UIPanel panel, float factor)
    {
        if (panel.isAnchored)
        {
            Multiply(panel.leftAnchor, factor);
            Multiply(panel.rightAnchor, factor);
            Multiply(panel.topAnchor, factor);
            Multiply(panel.bottomAnchor, factor);
        }
    }

    private static void Multiply(UIWidget widget, float factor)
    {
        // Anchored widgets and panels keep their relative anchor points and only have their
        // absolute offsets scaled.
        if (widget.isAnchored)
        {
            Multiply(widget.leftAnchor, factor);
            Multiply(widget.rightAnchor, factor);
            Multiply(widget.topAnchor, factor);
            Multiply(widget.bottomAnchor, factor);
        }
        else if(widget is UILabel)
        {
            UILabel label = widget as UILabel;
            // Unanchored labels round the scaled font size up: 22 at factor 1.5 gives 33, and 21
            // gives 32.
            label.fontSize = (int)System.Math.Ceiling(label.fontSize * factor);

            // if doesn't anchor, scaling up should compensate for any changes
            switch (label.overflowMethod)
            {
                case UILabel.Overflow.ShrinkContent:
                case UILabel.Overflow.ClampContent:
                    widget.width = (int)(widget.width * factor);
                    widget.height = (int)(widget.height * factor);
                    break;
                // ResizeHeight labels get only their width scaled, as their height follows the
                // text.
                case UILabel.Overflow.ResizeHeight:
                    widget.width = (int)(widget.width * factor);
                    break;
                default:
                    // don't do anything, the font size multiplication has already handled the scaling up
                    break;
            }   
        }
        else
        {
            // Other unanchored widgets have width and height scaled and truncated; 45 at factor
            // 1.5 becomes 67.
            widget.width = (int)(widget.width * factor);
            widget.height = (int)(widget.height * factor);
        }
    }

    private static Vector3 Multiply(Vector3 vector, float factor)
    {
        vector.x *= factor;
        vector.y *= factor;

        return vector;
    }

    private static void Multiply(UIRect.AnchorPoint ap, float factor)
    {
        // Anchor points without a target are skipped; the others keep their relative value and
        // scale only the absolute offset.
        if (ap != null && ap.target != null)
        {
            ap.Set(ap.relative, ap.absolute * factor);
        }
    }

    private static void Multiply(Mineria.GUI.UIPrefabLoader prefabloader, float factor)
    {
        if(prefabloader.IsUIObject)
        {
            prefabloader.Width = (int)(prefabloader.Width * factor);
            prefabloader.Height = (int)(prefabloader.Height * factor);

            // Anchored loaders scale their four edge offsets; the others scale the x and y of
            // their Offset.
            if(prefabloader.AnchorTarget)
            {
                prefabloader.Left = (int)(prefabloader.Left * factor);
                prefabloader.Right = (int)(prefabloader.Right * factor);
                prefabloader.Top = (int)(prefabloader.Top * factor);
                prefabloader.Bottom = (int)(prefabloader.Bottom * factor);
            }
            else
            {
                prefabloader.Offset = Multiply(prefabloader.Offset, factor);
            }
        }
    }

    private static void Multiply(Mineria.GUI.VirtualizedListView listview, float factor)
    {
        listview.LeftMargin *= factor;
        listview.TopMargin *= factor;
        listview.RightMargin *= factor;
        listview.BottomMargin *= factor;
        // Item sizes scale along with the margins here, while VirtualizedListView2 only has its
        // margins scaled.
        listview.ItemHeight *= factor;
        listview.ItemWidth *= factor;
    }

    private static void Multiply(Mineria.GUI.VirtualizedListView2 listview, float factor)
    {
        listview.LeftMargin *= factor;
        listview.TopMargin *= factor;
        listview.RightMargin *= factor;
        listview.BottomMargin *= factor;
    }

    private static int SeparatingCompare(UIWidget T1, UIWidget T2)
    {
        // Sorts ascending by local x; this is the order SpaceChildrenHorizontally spaces children
        // in.
        var pos1 = T1.transform.localPosition;
        return pos1.x.CompareTo(T2.transform.localPosition.x);
    }

    #endregion
}
