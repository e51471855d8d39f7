/*
 * Eases the object's local Euler angles toward a target equal to the angles captured in Start plus
 * Rotation times RotateRatio, over RotatePeriod seconds. Setting Rotation records the current
 * angles and time and enables the component. Update then interpolates each frame, and once the
 * period has passed it snaps to the target and disables itself. Until Start has run, the base
 * angles are zero.
 */
using UnityEngine;

namespace Mineria.GUI
{
    public class SmoothRotate : MonoBehaviour
    {
        private Vector3 _intialRotation;
        private Vector3 _startRotation;
        private float _startTime;
        private float _rotation;

        public Vector3 RotateRatio = Vector3.up;
        public float RotatePeriod = 0.3f;

        public float Rotation {
            get { return _rotation; }
            set {
                _rotation = value;
                _startRotation = transform.localRotation.eulerAngles;
                _startTime = Time.time;

                // Shifts the stored angle by one full turn when the move would exceed half a turn
                // on any axis. For example, base y 0, current y 350 and Rotation set to 10 give
                // diff -340, so _rotation becomes 370 and the lerp runs 350 to 370 instead of
                // backwards. The getter returns this adjusted value.
                Vector3 diff = _intialRotation + _rotation * RotateRatio - _startRotation;
                if(diff.x > 180 || diff.y > 180 || diff.z > 180) {
                    _rotation -= 360;
                }

                if(diff.x < -180 || diff.y < -180 || diff.z < -180) {
                    _rotation += 360;
                }

                enabled = true;
            }
        }

        void Start()
        {
            _intialRotation = transform.localRotation.eulerAngles;
        }

        void Update()
        {
            if(_startTime + RotatePeriod > Time.time) {
                transform.localRotation = Quaternion.Euler(Vector3.Lerp(_startRotation, _intialRotation + _rotation * RotateRatio, (Time.time - _startTime) / RotatePeriod));
            } else {
                transform.localRotation = Quaternion.Euler(_intialRotation + _rotation * RotateRatio);
                enabled = false;
            }
        }
    }
}
