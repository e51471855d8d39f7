/*
 * Lays a row of controls out along the bottom of the screen. The dialog is moved to the screen's
 * bottom edge, the Arrangement widget is sized from the active controls, and those controls are
 * arranged horizontally. A panel with a scroll view gets drag scrolling and is placed at once;
 * otherwise the panel slides into place with a tween.
 */
using System;
using Mineria.GUI;
using UnityEngine;

public class ControlRowDialog : UIDialog
{
   public ControlRowDialog() : base()
   {
   }

   public GameObject GetScrollViewObject()
   {
      return DialogObject.GetChild("Arrangement", "ControlPanel");
   }

   /// <summary>
   /// Same as LayoutControlsAnimated with controlPanelAnchored true, so the panel tweens unless a
   /// scroll view is found.
   /// </summary>
   protected void LayoutControls(UIControl[] controls, int height, int padding, int margin, int controlWidth,
                       int controlHeight, int minWidth)
   {
      LayoutControlsAnimated(controls, height, padding, margin, controlWidth, controlHeight, minWidth, true);
   }

   protected void LayoutControlsAnimated(UIControl[] controls, int height, int padding, int margin, int controlWidth,
                       int controlHeight, int minWidth, bool controlPanelAnchored)
   {
      var s = AppEnvironment.GetManualScreenSize();
      // Moves the dialog's origin to the bottom edge of the manual screen size.
      DialogObject.transform.localPosition = new Vector3(0, -s.y / 2f, DialogObject.transform.localPosition.z);

      var widget = DialogObject.FindChildComponentByName<UIWidget>("Arrangement");
      widget.height = height;
      // The widget starts half its height below the origin and is later moved to height/2 − 1,
      // e.g. from −100 to 99 for height 200; with no visible controls it stays below.
      widget.transform.localPosition = new Vector3(0, -height / 2, 0);

      // Width
      var vis = new System.Collections.Generic.List<UIControl>();
      for (var i = 0; i < controls.Length; i++)
      {
         // Only active controls count toward the width and get arranged.
         if (controls[i].UIObject.activeSelf)
         {
            vis.Add(controls[i]);
         }
      }

      // Width is the visible controls' width plus padding, capped at screen width minus margin and
      // raised to minWidth; 3 controls of 100, padding 20, screen 1024, margin 40 and minWidth 200
      // give 320.
      widget.width = Math.Max(minWidth, (int)Math.Min(vis.Count * controlWidth + padding, s.x - margin));

      // Arrange
      if (vis.Count > 0)
      {
         UIControl.ArrangeControlsHorizontally(vis, (int)(s.x - margin), controlWidth, controlHeight);

         WidgetLayoutHelper.ResetAnchors(DialogObject);

         var scrollView = GetScrollViewObject().GetComponent<UIScrollView>();
         if (scrollView != null)
         {
            UIControl.AttachDragScrollView(scrollView, vis);
            // A scroll view forces the instant placement below instead of the tween.
            controlPanelAnchored = false;
         }

         if (!controlPanelAnchored)
         {
            widget.transform.localPosition = new Vector3(0, height / 2 - 1, 0);
         }
         else
         {
            TweenPosition.Begin(widget.gameObject, 0.2f, new Vector3(0, height / 2 - 1, 0));
         }
      }
   }
}
