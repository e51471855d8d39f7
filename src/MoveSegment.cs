/// <summary>
/// Stores a start point and heading vector given at construction and returns them unchanged through
/// its two getters.
/// </summary>
public sealed class MoveSegment : IVectorProvider {
    private UnityEngine.Vector3 origin;
    private UnityEngine.Vector3 direction;
    public MoveSegment(UnityEngine.Vector3 start, UnityEngine.Vector3 heading) {
        origin = start;
        direction = heading;
    }
    public UnityEngine.Vector3 GetOrigin() {
        return origin;
    }
    public UnityEngine.Vector3 GetDirection() {
        return direction;
    }
}
