/// <summary>
/// A sequence that hands out its enumerator.
/// </summary>
internal interface IteratorBase<T>
{
	IEnumerableSource<T> GetEnumerator();
}
