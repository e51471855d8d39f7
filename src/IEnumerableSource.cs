/// <summary>
/// The typed side of an enumerator: its current value, and the end of its use.
/// </summary>
internal interface IEnumerableSource<T>
{
	T GetCurrent();
	void Dispose();
}
