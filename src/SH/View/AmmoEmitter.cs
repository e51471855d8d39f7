/*
 * Picks a launch point for a projectile from a unit's facing angle and hands it to AmmoView.
 * SetAmmoInfo stores the parent, source, target, attack and angle; a later EmitAmmo call turns the
 * angle into one of eight compass names, chooses and maybe mirrors one of five local offsets, and
 * creates the projectile from the shared pool. Each SetAmmoInfo allows one emission, since
 * EmitAmmo clears the stored attack.
 */
using UnityEngine;
using Mineria.Utils;
using Mineria.Data;
using SH.Model;

namespace SH.View
{
  public class AmmoEmitter : MonoBehaviour
  {
    /// <summary>
    /// One pool, created with 20, is shared by every emitter and exposed through AmmoPool.
    /// </summary>
    private static GameObjectPool s_pool = new GameObjectPool(20);

    public static GameObjectPool AmmoPool
    {
      get { return s_pool; }
    }

    public Vector3 AmmoPosN;
    public Vector3 AmmoPosNW;
    public Vector3 AmmoPosW;
    public Vector3 AmmoPosSW;
    public Vector3 AmmoPosS;

    public bool IsFacingEast;
    public bool FlipX;

    private Transform _parent;
    private IVectorProvider _source;
    private IVectorProvider _target;
    private IPendingAttack _ammo;
    private float _direction;
    private Vector3 _offset;

    public void SetAmmoInfo(Transform parent, IVectorProvider source, IVectorProvider target, IPendingAttack ammo, float direction, Vector3 offset)
    {
      _parent = parent;
      _source = source;
      _target = target;
      _ammo = ammo;
      _offset = offset;
      _direction = direction;
    }

    /// <summary>
    /// The direction argument is overwritten whenever the angle falls into a sector, so it only
    /// matters when none matches.
    /// </summary>
    public void EmitAmmo(string direction)
    {
      if (enabled && _ammo != null)
      {
        // Normalises the angle into [-180, 180): 370 becomes 10 and -200 becomes 160. Each
        // 45-degree sector then maps to a name, with North covering both ends, so 10 gives South
        // and 160 gives North.
        while (_direction >= 180)
        {
          _direction -= 360; 
        }
        while (_direction < -180)
        {
          _direction += 360;
        }

        if (-(180) <= _direction && _direction < -(157.5))
          direction = "North";
        else if (-(157.5) <= _direction && _direction < -(112.5))
          direction = "NorthWest";
        else if (-(112.5) <= _direction && _direction < -(67.5))
          direction = "West";
        else if (-(67.5) <= _direction && _direction < -(22.5))
          direction = "SouthWest";
        else if (-(22.5) <= _direction && _direction < 22.5)
          direction = "South";
        else if (22.5 <= _direction && _direction < 67.5)
          direction = "SouthEast";
        else if (67.5 <= _direction && _direction < 112.5)
          direction = "East";
        else if (112.5 <= _direction && _direction < 157.5)
          direction = "NorthEast";
        else if (157.5 <= _direction && _direction < 180)
          direction = "North";

        // Offsets come from the opposite side: South uses AmmoPosN, North uses AmmoPosS, and the
        // diagonals swap NW and SW. With FlipX set, x is mirrored for west-side names when the
        // unit faces east and for east-side names when it does not. An unknown name keeps
        // AmmoPosW.
        var emitPosition = AmmoPosW;
        switch (direction)
        {
          case "South":
            emitPosition = AmmoPosN;
            break;

          case "SouthWest":
            emitPosition = AmmoPosNW;
            if (IsFacingEast && FlipX)
            {
              emitPosition.x = emitPosition.x * -1;
            }
            break;
          case "SouthEast":
            emitPosition = AmmoPosNW;
            if (!IsFacingEast && FlipX)
            {
              emitPosition.x = emitPosition.x * -1;
            }
            break;

          case "West":
            emitPosition = AmmoPosW;
            if (IsFacingEast && FlipX)
            {
              emitPosition.x = emitPosition.x * -1;
            }
            break;
          case "East":
            emitPosition = AmmoPosW;
            if (!IsFacingEast && FlipX)
            {
              emitPosition.x = emitPosition.x * -1;
            }
            break;

          case "NorthWest":
            emitPosition = AmmoPosSW;
            if (IsFacingEast && FlipX)
            {
              emitPosition.x = emitPosition.x * -1;
            }
            break;
          case "NorthEast":
            emitPosition = AmmoPosSW;
            if (!IsFacingEast && FlipX)
            {
              emitPosition.x = emitPosition.x * -1;
            }
            break;

          case "North":
            emitPosition = AmmoPosS;
            break;
        }

        // The local offset is turned into a world point through this emitter's transform.
        AmmoView.CreateAmmo(s_pool, _parent,
          transform.TransformPoint(emitPosition),
          _offset, _source, _target, _ammo);
        _ammo = null;
      }
    }
  }
}
