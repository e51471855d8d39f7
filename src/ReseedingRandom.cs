/*
 * Random subclass whose every overridden draw reads bytes from a pluggable IStreamWriter source,
 * mixing in the current tick count before each block. A lazily built global instance over the
 * SHA-256 counter source feeds CreateBytes, and the default constructor seeds a new SHA-1-based
 * instance with eight bytes from it. Next, Next(max) and Next(min, max) turn raw 32-bit values
 * into ranges, and NextDouble divides a raw 64-bit value by 2^64.
 */
using System;
using System.Globalization;

#region public sealed class ReseedingRandom

public sealed class ReseedingRandom : Random
{
	#region Fields
	
	protected IStreamWriter Source;
	
	private static readonly IStreamWriter DefaultSource =
		new CounterModeWriter(new Sha1Hasher());
	
	private static readonly IStreamWriter Sha256Source =
		new CounterModeWriter(new Sha256Digest());
	
	private static readonly ReseedingRandom[] GlobalInstance = new ReseedingRandom[1];
	
	private static readonly Double TwoPow64 = Math.Pow(2.0, 64.0);
	
	#endregion
	
	
	#region Constructors
	
	/// <summary>
	/// The SHA-1 source is seeded with eight bytes drawn from the global instance.
	/// </summary>
	public ReseedingRandom() : this(DefaultSource)
	{
		Reseed(CreateBytes(8));
	}
	
	public ReseedingRandom(byte[] Seed) : this(DefaultSource)
	{
		Reseed(Seed);
	}
	
	/// <summary>
	/// base(0) only sets up the Random base class; all overridden draws here read from Source.
	/// </summary>
	public ReseedingRandom(IStreamWriter Source) : base(0)
	{
		this.Source = Source;
	}
	
	#endregion
	
	
	#region private static ReseedingRandom Global
	
	/// <summary>
	/// The single-element array holds the shared instance, built on first use.
	/// </summary>
	private static ReseedingRandom Global()
	{
		// If we haven't initialized yet, do it now
		if (GlobalInstance[0] == null)
		{
			// Grab the generator
			IStreamWriter generator = Sha256Source;
			// Wrap this generator in a buffered generator with 32-byte buffers
			generator = new ReverseBufferStream(generator, 32);
			ReseedingRandom global = GlobalInstance[0] = new ReseedingRandom(generator);
			// Seeded with the tick count and then 24 further bytes, after which between 1 and 32
			// bytes are drawn and dropped.
			global.ReseedWithValue(DateTime.Now.Ticks);
			global.Reseed(new RandomBytesSource().CreateBytes(24, true));
			global.GenerateBytes(1 + global.Next(32));
		}
		return GlobalInstance[0];
	}
	
	#endregion
	
	
	#region public static ReseedingRandom Create(string Generator)
	
	/// <summary>
	/// The name is upper-cased with the invariant culture and matched against two table strings;
	/// any other name throws ArgumentException.
	/// </summary>
	public static ReseedingRandom Create(string Generator)
	{
		string upper = Generator.ToUpper(System.Globalization.CultureInfo.InvariantCulture);
		IStreamWriter gen = null;
		if (upper == StringTable.igx(-474616672))
		{
			gen = DefaultSource;
		}
		else if (upper == StringTable.igx(-474616653))
		{
			gen = Sha256Source;
		}
		if (gen != null)
		{
			return new ReseedingRandom(gen);
		}
		throw new ArgumentException(StringTable.igx(-474616704) + Generator, StringTable.igx(-474616476));
	}
	#endregion

	
	#region public static byte[] CreateBytes(int NumBytes)
	
	public static byte[] CreateBytes(int NumBytes)
	{
		return Global().GenerateBytes(NumBytes);
	}
	#endregion

	
	#region public byte[] GenerateBytes(int NumBytes)
	
	public byte[] GenerateBytes(int NumBytes)
	{
		// The tick count is written to the source before each draw.
		ReseedWithValue(DateTime.Now.Ticks);
		byte[] bytes = new byte[NumBytes];
		NextBytes(bytes);
		return bytes;
	}
	#endregion
	
	#region public void Reseed(byte[] Entropy)
	
	public void Reseed(byte[] Entropy)
	{
		Source.Write(Entropy);
	}
	#endregion

	
	#region public void ReseedWithValue(long Entropy)
	
	public void ReseedWithValue(long Entropy)
	{
		Source.Write(Entropy);
	}
	#endregion

	
	#region public override int Next ()
	
	public override int Next()
	{
		int i;
		
		do {
			// Ensure non-negative
			i = NextInt32Raw() & Int32.MaxValue;
		
		// if 31 low bits are 1 we avoid this one in order to ensure that the result will be
		// a flat distribution if it has been divided to a range <1 or >1
		} while (i == Int32.MaxValue);
		return i;
	}
	#endregion

	
	#region public override int Next(int MaxValue)
	
	public override int Next(int MaxValue)
	{
		// handle complete edge case                   
		if (MaxValue < 2) {
			if (MaxValue < 0) {
				throw new ArgumentOutOfRangeException(StringTable.igx(-474616461));
			} else {
				return 0;
			}
		}
		
		// low-twos can be shortcut
		if ((MaxValue & -MaxValue) == MaxValue) {
			Int32 val = NextInt32Raw() & Int32.MaxValue;
			
			// Apparently the (long) casts are necessary to avoid overflow
			Int64 mul = unchecked((long) MaxValue * (long) val);
			mul >>= 31;
			return (Int32) mul;
		}
		
		// need to avoid bias as much as possible
		Int32 v;
		
		Int32 ret;
		
		do {
			// Again, avoid negatives 
			v = NextInt32Raw() & Int32.MaxValue;
			ret = v % MaxValue;
		
		// Repeat until the modulo result is guaranteed to be inside the ranges of signed integers    
		} while (v - ret + (MaxValue - 1) < 0);
		return ret;
	}
	#endregion

	
	#region public override int Next(int MinValue, int MaxValue)
	
	public override int Next(int MinValue, int MaxValue)
	{
		if (MaxValue <= MinValue) {
			if (MaxValue == MinValue) {
				return MinValue;
			} else {
				throw new ArgumentException(StringTable.igx(-474616506));
			}
		}
		// When the span overflows Int32, raw values are drawn until one falls within [MinValue,
		// MaxValue).
		int r = MaxValue - MinValue;
		if (r > 0) {
			return MinValue + Next(r);
		} else {
			while (true) {
				Int32 next = NextInt32Raw();
				if (next >= MinValue && next < MaxValue) {
					return next;
				}
			}
		}
	}
	#endregion

	
	#region public override void NextBytes(byte[] Buffer)
	
	public override void NextBytes(byte[] Buffer)
	{
		Source.WriteBlock(Buffer);
	}
	#endregion

	
	#region public void FillBytes(byte[] Buffer, int Offset, int Length)
	
	public void FillBytes(byte[] Buffer, int Offset, int Length)
	{
		Source.Write(Buffer, Offset, Length);
	}
	#endregion

	
	#region public override double NextDouble()
	
	public override double NextDouble()
	{
		// The 64-bit value is read as unsigned and divided by 2^64, giving a value from 0 up to 1.
		return Convert.ToDouble((ulong) NextInt64Raw()) / ReseedingRandom.TwoPow64;
	}
	#endregion
    
	
	#region public int NextInt32Raw()
	
	public int NextInt32Raw()
	{
		byte[] bytes = new byte[4];
		NextBytes(bytes);
		Int32 val = 0;
		for (int i = 0; i < 4; i++) {
			// The four bytes are combined with the first one as the most significant.
			val = (val << 8) + (bytes[i] & 0xff);
		}
		return val;
	}
	#endregion
	
	public long NextInt64Raw ()
	{
		// The first draw fills the upper 32 bits and the second the lower; uint casts keep the low
		// half from sign-extending.
		return (long) (uint) NextInt32Raw () << 32 | (uint) NextInt32Raw ();
	}
}
#endregion
