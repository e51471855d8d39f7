/*
 * Vector provider that returns the target's grid position, converted to world space, as both the
 * origin and the direction.
 */
using UnityEngine;

public sealed class WorldPositionProvider : IVectorProvider
{
   private IPositionable target;

   public WorldPositionProvider(IPositionable model)
   {
      target = model;
   }

   public Vector3 GetOrigin() => ScreenGeometry.GridToWorld((Vector2)target.Position);

   public Vector3 GetDirection() => GetOrigin();
}
