/*
 * Moves a UISlider toward Target so that it arrives at TargetTime, using wall-clock UTC time
 * rather than Unity's frame time; setting TargetTime or Value restarts the motion and re-enables
 * the component.
 */
using System;
using UnityEngine;

namespace Mineria.GUI
{
    /// <summary>
    /// Smoothly animates slider going to target.
    /// </summary>
    public class UISmoothSlider:MonoBehaviour
    {
        public float Target;
        public UISlider Slider;
        private DateTime _targetTime;
        public DateTime TargetTime
        {
            get
            {
                return _targetTime;
            }
            set
            {
                _targetTime=value;
                _lastUpdate=DateTime.UtcNow;
                enabled=true;
            }
        }

        public float Value
        {
            get
            {
                return Slider.value;
            }
            set
            {
                Slider.value=value;
                _lastUpdate=DateTime.UtcNow;
                enabled=true;
            }
        }

        private DateTime _lastUpdate;

        /// <summary>
        /// This function is called before the first frame update.
        /// </summary>
        void Start()
        {
            _lastUpdate=DateTime.UtcNow;
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        void Update()
        {
            if(_lastUpdate<DateTime.UtcNow)
            {
                if(DateTime.UtcNow<TargetTime)
                {
                    // Each step covers the share of the remaining gap equal to the time since the
                    // last step over the time left: with 1 s left and 0.1 s elapsed, the slider
                    // moves 10% of the way to Target.
                    Slider.value=Mathf.Lerp(Slider.value,Target,(float)((DateTime.UtcNow-_lastUpdate).TotalSeconds/(TargetTime-_lastUpdate).TotalSeconds));
                    _lastUpdate=DateTime.UtcNow;
                }
                else
                {
                    // Past TargetTime it snaps to Target and disables itself until TargetTime or
                    // Value is set again.
                    Slider.value=Target;
                    enabled=false;
                }
            }
        }
    }
}
