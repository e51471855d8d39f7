/*
 * Cross-fades two labels in a repeating loop: Label1 shows, fades out, Label2 fades in and shows,
 * fades out, then Label1 fades in again. Update derives the phase from the time elapsed since a
 * start time, and the Pause property freezes the loop at its start with Label1 visible.
 */
using Mineria.Utils;
using UnityEngine;

namespace Mineria.GUI
{
    /// <summary>
    /// UILabel fading animation.
    /// </summary>
    public class UILabelFadeAnimation:MonoBehaviour
    {
        public UILabel Label1;
        public UILabel Label2;

        public float DisplaySeconds=5.0f;
        public float FadeInSeconds=0.5f;
        public float FadeOutSeconds=0.5f;

        /// <summary>
        /// Zero means not started yet; the first Update stamps it with Time.time, and unpausing
        /// restamps it so the loop restarts from Label1.
        /// </summary>
        private float _startTime=0.0f;

        private bool _pause=false;
        public bool Pause
        {
            get
            {
                return _pause;
            }
            set
            {
                if(_pause!=value)
                {
                    _pause=value;
                    if(!_pause)
                    {
                        _startTime=Time.time;
                    }
                }
            }
        }

        /// <summary>
        /// Sets label's alpha value.
        /// </summary>
        /// <param name="label">Label.</param>
        /// <param name="a">The alpha value.</param>
        private void _SetAlpha(UILabel label,float a)
        {
            // Skips the assignment when the alpha already matches, so a label is only written when
            // its alpha changes.
            if(label.color.a!=a)
            {
                var color=label.color;
                color.a=a;
                label.color=color;
            }
        }

        /// <summary>
        /// Update this instance.
        /// </summary>
        void Update()
        {
            if(_startTime==0.0f)
            {
                _startTime=Time.time;
            }

            var totalLabelSeconds=DisplaySeconds+FadeInSeconds+FadeOutSeconds;
            var elapsed=Time.time-_startTime;
            // Position inside a full loop made of two halves, each
            // DisplaySeconds+FadeOutSeconds+FadeInSeconds long. With the defaults a half is 6 s
            // and the loop 12 s, so elapsed 13 s gives cycling 13-floor(13/6/2)*12=1, inside
            // Label1's display phase.
            var cycling=elapsed-Mathf.Floor((elapsed/totalLabelSeconds)/2.0f)*totalLabelSeconds*2.0f;

            //allow pause to work in mid-state
            if(Pause)
            {
                // Zero lands in the first branch, so a paused animation holds Label1 fully opaque
                // and Label2 hidden.
                cycling=0.0f;
            }

            //start
            if(cycling<DisplaySeconds)
            {
                //DisplaySeconds
                _SetAlpha(Label1,1.0f);
                _SetAlpha(Label2,0.0f);
            }
            else if(cycling<DisplaySeconds+FadeOutSeconds)
            {
                //FadeOutSeconds
                _SetAlpha(Label1,Mathf.Lerp(1.0f,0.0f,(cycling-DisplaySeconds)/FadeOutSeconds));
                _SetAlpha(Label2,0.0f);
            }
            else if(cycling<totalLabelSeconds)
            {
                //FadeInSeconds
                _SetAlpha(Label1,0.0f);
                // The fraction runs from 0 to 1 over the fade; with the defaults, cycling 5.75
                // gives (5.75-5-0.5)/0.5=0.5 alpha.
                _SetAlpha(Label2,Mathf.Lerp(0.0f,1.0f,(cycling-DisplaySeconds-FadeOutSeconds)/FadeInSeconds));
            }
            //2nd half
            else if(cycling<totalLabelSeconds+DisplaySeconds)
            {
                //DisplaySeconds
                _SetAlpha(Label1,0.0f);
                _SetAlpha(Label2,1.0f);
            }
            else if(cycling<totalLabelSeconds+DisplaySeconds+FadeOutSeconds)
            {
                //FadeOutSeconds
                _SetAlpha(Label1,0.0f);
                _SetAlpha(Label2,Mathf.Lerp(1.0f,0.0f,(cycling-totalLabelSeconds-DisplaySeconds)/FadeOutSeconds));
            }
            else
            {
                //FadeInSeconds
                _SetAlpha(Label1,Mathf.Lerp(0.0f,1.0f,(cycling-totalLabelSeconds-DisplaySeconds-FadeOutSeconds)/FadeInSeconds));
                _SetAlpha(Label2,0.0f);
            }
        }
    }
}
