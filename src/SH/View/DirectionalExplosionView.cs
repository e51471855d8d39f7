/*
 * Slides an effect from a start point to a stop point over Duration seconds, facing the horizontal
 * direction of travel. It then reports completion to the linked ExplosionView, or destroys its own
 * object when none is linked, after HitDelay when that is positive.
 */
using System;
using UnityEngine;
using Mineria.Data;
using Mineria.Utils;

namespace SH.View
{
  public class DirectionalExplosionView : MonoBehaviour
  {
    public ExplosionView Explosion;
    public float Duration;
    public float HitDelay;

    private bool _fEnabled;
    private Vector3 _start;
    private Vector3 _stop;
    private float _startTime;
    private float _stopTime;

    private void _NotifyExplosionDone()
    {
      if (Explosion != null)
      {
        Explosion.OnExplosionDone();
      }
      else
      {
        var go = gameObject;
        ResourceHelper.DestroyAndClear(ref go);
      }
    }

    public void TriggerDirectionExplosion(Vector3 start, Vector3 stop)
    {
      // With Duration zero or less nothing moves and no completion is reported. A purely vertical
      // path leaves the rotation unchanged, and Update is called at once so the start position
      // applies this frame.
      if (Duration > 0)
      {
        _startTime = Time.time;
        _stopTime = _startTime + Duration;
        _start = start;
        _stop = stop;

        var d = _stop - _start;
        d.y = 0;
        if (d.sqrMagnitude > 0)
        {
          d.Normalize();
          transform.localRotation = Quaternion.FromToRotation(new Vector3(1, 0, 0), d);
        }
        
        _fEnabled = true;
        Update();
      }
    }

    private void Update()
    {
      if (_fEnabled)
      {
        if (Time.time < _stopTime)
        {
          transform.localPosition = Vector3.Lerp(_start, _stop, (Time.time - _startTime) / (_stopTime - _startTime));
        }
        else
        {
          // Snaps to the stop point and clears the flag so completion is reported only once.
          transform.localPosition = _stop;
          _fEnabled = false;

          if (HitDelay > 0)
          {
            UpdateManager.BeginInvoke(() =>
            {
              _NotifyExplosionDone();
            }, HitDelay);
          }
          else
          {
            _NotifyExplosionDone();
          }
        }
      }
    }
  }
}
