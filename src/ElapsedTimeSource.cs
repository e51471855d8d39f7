using System;

/// <summary>
/// A running task whose value (what is left of it) is read at a given time.
/// </summary>
public abstract class ElapsedTimeSource
{
	public abstract long ReadValue(DateTime time);

	/// <summary>
	/// Pays to finish the task now, which frees its builder or trainer.
	/// </summary>
	public abstract void Complete(DateTime time);
}
