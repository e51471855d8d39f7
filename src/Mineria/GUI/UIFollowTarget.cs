using System;
using System.Collections.Generic;
using UnityEngine;
using System.Diagnostics;
using Mineria.Utils;
using Mineria.Data;
using Debug=UnityEngine.Debug;

namespace Mineria.GUI
{

    /// <summary>
    /// This class is used to position UI objects on world space objects.
    /// </summary>
    public class UIFollowTarget:DisposableObject
    {
        //private
        private Camera _uiCamera=null;
        private Camera _mainCamera=null;
        /// <summary>
        /// Keys are world objects and values are the UI objects that follow them; each world object
        /// has at most one UI object, and registering it again replaces the old one.
        /// </summary>
        private Dictionary<GameObject,GameObject> _mapUITargets=null;

        //constructor
        private UIFollowTarget()
        {
            _mapUITargets=new Dictionary<GameObject, GameObject>();
        }

        //static
        static private UIFollowTarget s_instance=new UIFollowTarget();


        /// <summary>
        /// Updates all registered targets.
        /// </summary>
        private void _UpdateTargets()
        {
            // Nothing is moved until Initialize has supplied both cameras, so registered UI keeps
            // its last position and active state until then.
            if(_mainCamera!=null && _uiCamera!=null)
            {
                foreach(var kvp in _mapUITargets)
                {
                    _UpdateUITarget(kvp.Key,kvp.Value);
                }
            }
        }

        /// <summary>
        /// Updates one target's UI position to align with game world object.
        /// </summary>
        /// <param name="obj">Object.</param>
        /// <param name="ui">User interface.</param>
        private void _UpdateUITarget(GameObject obj,GameObject ui)
        {
            var ptUIPos=obj.transform.position;

            var srRenderer=obj.GetComponent<SpriteRenderer>();
            if(srRenderer!=null)
            {
                // The local offset is divided by the object's own y scale so the anchor ends up
                // about 1.2 world units above the pivot whatever the scale; a y scale of zero
                // gives a non-finite point.
                ptUIPos=srRenderer.transform.TransformPoint(new Vector3(0.0f,1.2f/obj.transform.localScale.y,0.0f));
            }
            else
            {
                var rr=obj.GetComponentInChildren<Renderer>();
                if(rr!=null)
                {
                    // The top corner of the first child renderer's bounds is used, so the label
                    // sits at the upper corner of the mesh, not its center.
                    ptUIPos=rr.bounds.max;
                }
            }

            ptUIPos=_mainCamera.WorldToViewportPoint(ptUIPos);
            // A perspective camera gives z of zero or less for points behind it; those would
            // project back into the view, so they are hidden. Viewport edges themselves count as
            // outside.
            var bVisible=(_mainCamera.orthographic || ptUIPos.z>0.0f) &&
                         (0.0f<ptUIPos.x && ptUIPos.x<1.0f) &&
                         (0.0f<ptUIPos.y && ptUIPos.y<1.0f);
            ui.SetActive(bVisible);

            if(bVisible)
            {
                ui.transform.position=_uiCamera.ViewportToWorldPoint(ptUIPos);
                ptUIPos=ui.transform.localPosition;
                // Local coordinates are floored to whole units so the label lands on whole pixels
                // and does not blur while the target moves.
                ptUIPos.x=Mathf.FloorToInt(ptUIPos.x);
                ptUIPos.y=Mathf.FloorToInt(ptUIPos.y);
                ptUIPos.z=0.0f;
                ui.transform.localPosition=ptUIPos;
            }
        }

        /// <summary>
        /// Frees all data associated with this class.
        /// </summary>
        protected override void _DisposeInternal()
        {
            _mapUITargets.Clear();
        }

        //static public methods
        /// <summary>
        /// Initialize the follow target class with the specified cameras.
        /// </summary>
        /// <param name="mainCamera">Main camera.</param>
        /// <param name="uiCamera">User interface camera.</param>
        static public void Initialize(Camera mainCamera,Camera uiCamera)
        {
            lock(s_instance)
            {
                s_instance._mainCamera=mainCamera;
                s_instance._uiCamera=uiCamera;
                // Re-initializing drops every registration, so targets must be registered again
                // after a camera change.
                s_instance._mapUITargets.Clear();
            }
        }

        /// <summary>
        /// Updates all registered targets.
        /// </summary>
        static public void UpdateTargets()
        {
            lock(s_instance)
            {
                s_instance._UpdateTargets();
            }
        }

        /// <summary>
        /// Updates specified target's UI position.
        /// </summary>
        /// <param name="obj">Object.</param>
        static public void UpdateTarget(GameObject obj)
        {
            lock(s_instance)
            {
                GameObject goUI=null;
                if(s_instance._mapUITargets.TryGetValue(obj,out goUI))
                {
                    s_instance._UpdateUITarget(obj,goUI);
                }
            }
        }

        /// <summary>
        /// Registers a target to be tracked for position changes by this class.
        /// </summary>
        /// <param name="obj">Target.</param>
        static public void RegisterTarget(GameObject obj,GameObject ui)
        {
            lock(s_instance)
            {
                s_instance._mapUITargets[obj]=ui;
                // Positions the UI at once, which needs Initialize to have run first, because this
                // call does not check the cameras.
                s_instance._UpdateUITarget(obj,ui);
            }
        }

        /// <summary>
        /// Unregisters a target previously registered by UIFollowTarget.
        /// </summary>
        /// <param name="obj">Object.</param>
        static public void UnregisterTarget(GameObject obj)
        {
            lock(s_instance)
            {
                s_instance._mapUITargets.Remove(obj);
            }
        }
    }
}
