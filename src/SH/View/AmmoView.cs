/*
 * Moves a pooled projectile from its launch point to a target over the attack's flight time, then
 * triggers the explosion and returns the object to the pool. CreateAmmo takes or adds this
 * component on a pooled object and resets its state, Update interpolates the position each frame
 * until the arrival time, and the hit branch runs once before recycling, either at once or after
 * the explode pause.
 */
using System.Collections;
using UnityEngine;
using Mineria.Data;
using Mineria.Utils;
using SH.Model;

namespace SH.View
{
  public class AmmoView : MonoBehaviour
  {
    public static AmmoView CreateAmmo(GameObjectPool pool, Transform parent, Vector3 start, Vector3 offset, IVectorProvider source, IVectorProvider target, IPendingAttack ammo)
    {
      var go = pool.Get(ammo.Info.AmmoPrefab, parent);
      // The object stays disabled while configured and is enabled only after position and rotation
      // are set; _isHit is reset because pooled objects come back holding old state.
      _DisableEffect(go);

      var ammoView = go.GetComponent<AmmoView>();
      if (ammoView == null) ammoView = go.AddComponent<AmmoView>();
      ammoView._pool = pool;
      ammoView._obj = go;
      ammoView._source = source;
      ammoView._target = target;
      ammoView._ammo = ammo;
      ammoView._isHit = false;
      ammoView._emitTime = Time.time;
      ammoView._hitTime = ammo.ArrivalTime;
      ammoView._start = start;
      ammoView._offset = offset;
      ammoView._UpdateRotation();

      go.transform.localPosition = start;
      _EnableEffect(go);
      // Type 2 ammo whose source and target are under 5 grid units apart is hidden and recycled
      // 0.1 after its arrival time instead of flying.
      if (ammoView._ammo.Info.AmmoType == 2)
      {
        if (Vector2.Distance(ScreenGeometry.WorldToGrid(ammoView._SourcePosition), ScreenGeometry.WorldToGrid(ammoView._TargetPosition)) < 5)
        {
          go.SetActive(false);
          UpdateManager.BeginInvoke(() => ammoView._Recycle(), ammo.ArrivalTime - Time.time + 0.1f);
        }
      }
      return ammoView;
    }

    private float _emitTime;
    private float _hitTime;

    private GameObjectPool _pool;
    private GameObject _obj;
    private IVectorProvider _source;
    private IVectorProvider _target;
    private IPendingAttack _ammo;
    private Vector3 _start;
    private Vector3 _offset;

    private bool _isHit;

    protected void _Recycle()
    {
      // Unity's object check is also false for a destroyed object, in which case only the
      // references are cleared.
      if (_obj)
      {
        _DisableEffect(_obj);
        _pool.Recycle(_ammo.Info.AmmoPrefab, _obj);
      }
      _pool = null;
      _target = null;
      _obj = null;
      _ammo = null;
    }

    private Vector3 _SourcePosition
    {
      get { return _source.GetOrigin(); }
    }

    private Vector3 _TargetPosition
    {
      get
      {
        // Type 1 ammo with a height ratio above 0.5 aims at the target's GetDirection value
        // instead of its origin.
        if (_ammo.Info.AmmoType == 1 && _ammo.Info.HeightRatio > 0.5f)
        {
          return _target.GetDirection() + _offset;
        }
        return _target.GetOrigin() + _offset;
      }
    }

    private static void _EnableEffect(GameObject go)
    {
      go.SetActive(true);
      go.EnableParticleEffect();
    }

    private static void _DisableEffect(GameObject go)
    {
      go.DisableParticleEffect();
      go.SetActive(false);
    }

    private IEnumerator _RecycleAsync()
    {
      yield return new WaitForSeconds(_ammo.Info.ExplodePause / 1000f);
      _Recycle();
    }

    private Vector3 _CalculatePosition(float r)
    {
      // Aims at a point pulled back three tiles along the camera's forward axis. For type 1 the
      // added height is h times HeightRatio times (1 - 4(r - 0.5)^2): zero at r 0 and 1, highest
      // at 0.5; with distance 10 and ratio 0.4, h is 5, the peak is 2 and r 0.25 gives 1.5.
      var pos = Vector3.Lerp(_start, _TargetPosition - GameViewHelper.GetCameraForward() * ScreenGeometry.tileSize * 3, r);
      if (_ammo.Info.AmmoType == 1)
      {
        var h = Vector3.Distance(_start, _TargetPosition) / 2;
        var y = h * _ammo.Info.HeightRatio - h * _ammo.Info.HeightRatio / 0.25f * (r - 0.5f) * (r - 0.5f) + pos.y;
        pos = new Vector3(pos.x, y, pos.z);
      }

      return pos;
    }

    private Quaternion _CalculateRotation(Vector3 d)
    {
      // Only the x and y of the screen direction count; the result keeps the current x and y
      // angles and takes z from rotating the right axis onto that direction.
      d.z = 0;
      Quaternion q = Quaternion.FromToRotation(Vector3.right, d);
      Vector3 eulerAngles = transform.localRotation.eulerAngles;
      return Quaternion.Euler(new Vector3(eulerAngles.x, eulerAngles.y, q.eulerAngles.z));
    }

    private void _UpdateRotation()
    {
      if (_ammo.Info.AmmoType == 2 && Camera.main != null)
      {
        transform.localRotation = _CalculateRotation(Camera.main.WorldToScreenPoint(_TargetPosition) - Camera.main.WorldToScreenPoint(_start));
      }
    }
    
    private void Update()
    {
      if (Time.time < _hitTime)
      {
        // r is the fraction of flight time elapsed: emitted at 10 and arriving at 12, time 11
        // gives 0.5.
        transform.localPosition = _CalculatePosition((Time.time - _emitTime) / (_hitTime - _emitTime));
        _UpdateRotation();
      }
      else if(!_isHit)
      {
        // Set first so the hit branch runs once. ExplodePause is in milliseconds, and the
        // coroutine path needs an active object because Unity cannot start coroutines on inactive
        // ones.
        _isHit = true;
        if (_obj)
        {
          ExplosionView.NotifyExplosion(_TargetPosition, _ammo, _pool, transform.parent);
          if (_ammo.Info.ExplodePause > 0 && gameObject.activeSelf)
            StartCoroutine(_RecycleAsync());
          else
            _Recycle();
        }
      }
    }
  }
}
