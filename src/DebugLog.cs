using System;
using Mineria.Data;
using UnityEngine;

/// <summary>
/// Small class used to record debug log.
/// </summary>
public sealed class DebugLog
{
    private static DebugLog _instance;

    /// <summary>
    /// Circular buffer with debug logs.
    /// </summary>
    private CircularBuffer<string> _logs = new CircularBuffer<string>(100);

    public DebugLog() {
    }

    /// <summary>
    /// Lock object
    /// </summary>
    private static object _lockObject = new object();

    public static void Write(IFloatSink[] sinks)
    {
    }

    public static void Write(IFloatSink sink)
    {
    }

    public static string ReadRecent(int lines)
    {
        System.Text.StringBuilder output = new System.Text.StringBuilder();

        // The lock is on the instance, the same one Append uses, so reads never see a
        // half-finished push.
        lock (GetInstance())
        {
            // The loop walks backwards from the newest entry and stops after the requested number
            // of lines or when the buffer runs out. Each entry is followed by a blank line.
            for (int i = GetInstance()._logs.Length; i > 0 && lines > 0; lines--, i--)
            {
                output.AppendLine(GetInstance()._logs[GetInstance()._logs.FirstIndex + i - 1]);
                output.AppendLine();
            }
        }

        return output.ToString();
    } // End of method: ReadRecent

    public static void Write(string format, string count)
    {
    }

    public static void Write(string format, object[] parameters)
    {
    }

    public static void LogException(System.Exception e)
    {
        UnityEngine.Debug.LogException(e);
        // An empty argument array leaves the text unformatted, so braces in the exception message
        // are safe.
        Append(string.Format("UNCAUGHT_EXCEPTION: {0}", e), new object[0]);
    }

    public static void LogInfo(string format, object[] parameters)
    {
    }

    public static void Write(object obj)
    {
    }

    public static void LogWarning(string format, object[] parameters)
    {
    }

    public static void LogError(string format, object[] parameters)
    {
    }

    public static CircularBuffer<string> GetEntries()
    {
        return GetInstance()._logs;
    }

    private static DebugLog GetInstance()
    {
        // Double-checked creation makes sure only one instance is built even when several threads
        // call at once.
        if (_instance == null)
        {
            lock (_lockObject) {
                if (_instance == null) {
                    _instance = new DebugLog ();
                }
            }
        }
        return _instance;
    } // End of method: GetInstance

    /// <summary>
    /// Appends a time-stamped message to the log, formatting it with the arguments if any are given.
    /// </summary>
    /// <param name="format">Message format.</param>
    /// <param name="args">Args.</param>
    public static void Append(string format, object[] args)
    {
        string msg = format;
        // Format is applied only when arguments are given, so messages without arguments may
        // contain braces.
        if (args != null && args.Length > 0)
        {
            msg = string.Format(format, args);
        }
        // Each entry is prefixed with the local time. The buffer keeps the latest 100 entries.
        msg = string.Format("[{0}]:{1}\n", System.DateTime.Now, msg);

        lock (GetInstance())
        {
            GetInstance()._logs.Push(msg);
        }
    } // End of method: Append
}
