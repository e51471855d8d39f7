/*
 * Subclass of Exception that only passes an optional message and inner exception through to the
 * base class.
 */
using System;

public class GameException : Exception
{
	public GameException()
	{
	}
	
	public GameException(string a) : base(a)
	{
	}
	
	public GameException(string a, Exception b) : base(a, b)
	{
	}
}
