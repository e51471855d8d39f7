/*
 * Spins the local rotation continuously, one full turn per MillisecondsPerCircle, adding the
 * scaled angle to InitalState.
 */
using UnityEngine;

namespace Mineria.GUI
{
    public class AutoRotate : MonoBehaviour
    {
        public int MillisecondsPerCircle = 1000;

        public Vector3 InitalState = new Vector3(90f, 0f, 0f);

        public Vector3 RotateRatio = new Vector3(0f, 0f, 1f);

        void Update()
        {
            int millsSecIdx = Mathf.CeilToInt(Time.time * 1000) % MillisecondsPerCircle;

            // At 1.25 s with a period of 1000, 1250 % 1000 = 250 gives 90 degrees; the angle is
            // rounded up to a whole degree.
            int eulerRotation = Mathf.CeilToInt(((float)millsSecIdx / (float)MillisecondsPerCircle) * 360f);
            transform.localRotation = Quaternion.Euler(InitalState + RotateRatio * eulerRotation);
        }
    }
}
