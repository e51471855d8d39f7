/// <summary>
/// Supplies an origin point and a direction as two Unity Vector3 values.
/// </summary>
public interface IVectorProvider {
    UnityEngine.Vector3 GetOrigin();
    UnityEngine.Vector3 GetDirection();
}
