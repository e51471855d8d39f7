using System;


/// <summary>
/// Pairs a BinaryBase with a ReseedingRandom; both are fixed at construction and never null.
/// </summary>
public sealed class OptionsWrapper : BinaryBase {
	/// <summary>
	/// Reference to the wrapped object.
	/// </summary>
	private readonly BinaryBase inner;
	
	/// <summary>
	/// Options held alongside the wrapped object.
	/// </summary>
	private readonly ReseedingRandom options;
	
	public OptionsWrapper(BinaryBase stream, ReseedingRandom decoder)
	{
		if(stream == null) {
			throw new ArgumentNullException("stream");
		}
		
		// Cast to object so the null check compares references rather than any overloaded
		// operator.
		if((object)decoder == null) {
			throw new ArgumentNullException("decoder");
		}
		
		this.inner = stream;
		this.options = decoder;
	}
	
	/// <summary>
	/// Initializes a new instance of the <see cref="OptionsWrapper"/> class.
	/// </summary>
	/// <param name="stream">The object to wrap around.</param>
	public OptionsWrapper(BinaryBase stream) : this(stream, new ReseedingRandom())
	{
	}
	
	/// <summary>
	/// Returns the options held by this wrapper.
	/// </summary>
	/// <output>The options instance.</output>
	public ReseedingRandom GetOptions()
	{
		// Same value as GetOptionsCore.
		return GetOptionsCore();
	}
	
	public ReseedingRandom GetOptionsCore()
	{
		return this.options;
	}
	
	public BinaryBase GetInner()
	{
		return this.inner;
	}
}
