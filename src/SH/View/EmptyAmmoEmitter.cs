/*
 * Accepts EmitAmmo calls with a direction name and does nothing.
 */
using UnityEngine;

namespace SH.View
{
  public class EmptyAmmoEmitter : MonoBehaviour
  {
    public void EmitAmmo(string direction)
    {
    }
  }
}
