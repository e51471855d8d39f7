using System;

namespace Mineria.Data
{
	/// <summary>
	/// A signed 64-bit fixed-point number with 32 fraction bits (Q31.32), so that the battle
	/// arithmetic gives the same result on every device. Conversion to int or long rounds down;
	/// conversion from float or double rounds to the nearest step (2^-32). A product rounds down, a
	/// quotient toward zero. Results beyond the range stop at its ends, so MaxValue + One is still
	/// MaxValue (the target search starts from it).
	/// </summary>
	public struct Fix64
	{
		private const int FractionBits = 32;
		private const long OneRaw = 1L << FractionBits;

		public static readonly Fix64 Zero = new Fix64(0);
		public static readonly Fix64 One = new Fix64(OneRaw);
		public static readonly Fix64 MaxValue = new Fix64(long.MaxValue);

		private Fix64(long raw)
		{
			_raw = raw;
		}

		public static explicit operator Fix64(int value)
		{
			return new Fix64((long)value << FractionBits);
		}

		public static explicit operator Fix64(long value)
		{
			return new Fix64(value << FractionBits);
		}

		public static explicit operator Fix64(float value)
		{
			return (Fix64)(double)value;
		}

		public static explicit operator Fix64(double value)
		{
			return new Fix64((long)Math.Round(value * OneRaw));
		}

		public static explicit operator int(Fix64 value)
		{
			return (int)(value._raw >> FractionBits);
		}

		public static explicit operator long(Fix64 value)
		{
			return value._raw >> FractionBits;
		}

		public static explicit operator float(Fix64 value)
		{
			return (float)((double)value._raw / OneRaw);
		}

		public static explicit operator double(Fix64 value)
		{
			return (double)value._raw / OneRaw;
		}

		public static Fix64 operator +(Fix64 a, Fix64 b)
		{
			return _Saturate((Int128)a._raw + b._raw);
		}

		public static Fix64 operator -(Fix64 a, Fix64 b)
		{
			return _Saturate((Int128)a._raw - b._raw);
		}

		public static Fix64 operator *(Fix64 a, Fix64 b)
		{
			return _Saturate(((Int128)a._raw * b._raw) >> FractionBits);
		}

		public static Fix64 operator /(Fix64 a, Fix64 b)
		{
			return _Saturate(((Int128)a._raw << FractionBits) / b._raw);
		}

		public static bool operator ==(Fix64 a, Fix64 b)
		{
			return a._raw == b._raw;
		}

		public static bool operator !=(Fix64 a, Fix64 b)
		{
			return a._raw != b._raw;
		}

		public static bool operator <(Fix64 a, Fix64 b)
		{
			return a._raw < b._raw;
		}

		public static bool operator >(Fix64 a, Fix64 b)
		{
			return a._raw > b._raw;
		}

		public static bool operator <=(Fix64 a, Fix64 b)
		{
			return a._raw <= b._raw;
		}

		public static bool operator >=(Fix64 a, Fix64 b)
		{
			return a._raw >= b._raw;
		}

		public static Fix64 Min(Fix64 a, Fix64 b)
		{
			return a._raw <= b._raw ? a : b;
		}

		public static Fix64 Ceiling(Fix64 value)
		{
			return new Fix64((value._raw + OneRaw - 1) & ~(OneRaw - 1));
		}

		/// <summary>
		/// Rounds down to a step; computed on integers only, like the rest.
		/// </summary>
		public static Fix64 Sqrt(Fix64 value)
		{
			UInt128 rest = (UInt128)(ulong)value._raw << FractionBits;
			UInt128 root = 0;
			UInt128 bit = (UInt128)1 << 94;
			while (bit > rest)
			{
				bit >>= 2;
			}
			while (bit != 0)
			{
				if (rest >= root + bit)
				{
					rest -= root + bit;
					root = (root >> 1) + bit;
				}
				else
				{
					root >>= 1;
				}
				bit >>= 2;
			}
			return new Fix64((long)root);
		}

		/// <summary>
		/// from + (to - from) * t, without clamping t.
		/// </summary>
		public static Fix64 Lerp(Fix64 from, Fix64 to, Fix64 t)
		{
			return from + (to - from) * t;
		}

		/// <summary>
		/// True when value lies between a and b, ends included, in either order.
		/// </summary>
		public static bool InRange(Fix64 value, Fix64 a, Fix64 b)
		{
			return Min(a, b) <= value && value <= (a < b ? b : a);
		}

		public int CompareTo(Fix64 other)
		{
			return _raw.CompareTo(other._raw);
		}

		public override bool Equals(object obj)
		{
			return obj is Fix64 && ((Fix64)obj)._raw == _raw;
		}

		public override int GetHashCode()
		{
			return _raw.GetHashCode();
		}

		public override string ToString()
		{
			return ((double)this).ToString();
		}

		private static Fix64 _Saturate(Int128 raw)
		{
			return new Fix64(raw > long.MaxValue ? long.MaxValue : raw < long.MinValue ? long.MinValue : (long)raw);
		}

		private readonly long _raw;
	}
}
