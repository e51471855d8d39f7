/// <summary>
/// Callbacks that receive a TimedEntry or a single typed value.
/// </summary>
public delegate void PayloadCallback(TimedEntry entry);

public delegate void ValueCallback<T>(T value);
