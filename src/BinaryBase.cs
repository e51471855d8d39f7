/// <summary>
/// Base of the key and parameter objects handed to a cipher's Init.
/// </summary>
public abstract class BinaryBase
{
}
