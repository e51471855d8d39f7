/// <summary>
/// Receives a float level through its single SetLevel method.
/// </summary>
public interface IFloatSink {
    void SetLevel(float level);
}
