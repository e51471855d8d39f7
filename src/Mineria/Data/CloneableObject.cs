using System;

namespace Mineria.Data
{
	/// <summary>
	/// Clone gives a shallow copy: fields of reference type are shared with the original.
	/// </summary>
	public class CloneableObject : DisposableObject, ICloneable
	{
		public virtual object Clone()
		{
			return MemberwiseClone();
		}
	}
}
