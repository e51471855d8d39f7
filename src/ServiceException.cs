using System;

/// <summary>
/// Game exception with the three standard constructors.
/// </summary>
public sealed class ServiceException : GameException
{
  public ServiceException()
    : base()
  {
  }

  public ServiceException(string message)
    : base(message)
  {
  }

  public ServiceException(string message, Exception innerException)
    : base(message, innerException)
  {
  }
}
