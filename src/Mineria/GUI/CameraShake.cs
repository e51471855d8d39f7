/*
 * Jitters this object's position randomly around where it was when Shake was called. The offset
 * shrinks by ShakeDecay each frame, and the object snaps back when it reaches zero.
 */
using UnityEngine;

namespace Mineria.GUI
{
    public class CameraShake : MonoBehaviour
    {
        public float ShakeDecay = 0.0025f;
        public float ShakeIntensity = 0.05f;

        private Vector3 _OriginPosition;
        private float _ShakeIntensity;

        void Update()
        {
            if (_ShakeIntensity > 0)
            {
                transform.position = _OriginPosition + Random.insideUnitSphere * _ShakeIntensity;
                // Decay is per frame: 0.05 minus 0.0025 per frame reaches zero after 20 frames.
                _ShakeIntensity -= ShakeDecay;

                if (_ShakeIntensity <= 0)
                {
                    transform.position = _OriginPosition;
                }
            }
        }

        public void Shake()
        {
            _OriginPosition = transform.position;
            _ShakeIntensity = ShakeIntensity;
        }
    }
}
