/// <summary>
/// Serializes using a ReseedingRandom, to a string, or into byte buffers.
/// </summary>
public interface IPayloadSerializer {
    void Serialize(ReseedingRandom random);
    string Serialize();
    int Serialize(byte[] buffer, int offset);
    int Serialize(byte[] buffer);
}
