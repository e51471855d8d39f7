/*
 * Holds a list of unlock conditions and offers static calls that let every condition, or only
 * those of one condition type, try to grant its reward. The shared instance loads from persistent
 * storage on first read and is saved whenever a non-null value is assigned.
 */
using System;

public sealed class TriggerConfig
{
    [StringKey("A")]
    public string key;

    [StringKey("B")]
    public UnlockCondition[] triggers;

    [Singleton]
    private static TriggerConfig _current;

    public static void RaiseAll()
    {
        // With no loaded config the call does nothing.
        if (Current != null)
        {
            Current.RaiseAllInternal();
        }
    }

    public static void RaiseById(int id)
    {
        if (Current != null)
        {
            Current.RaiseByIdInternal(id);
        }
    }

    private void RaiseAllInternal()
    {
        // The try wraps the whole loop, so an exception from one trigger is logged and the
        // remaining triggers are skipped for this call.
        try
        {
            if (triggers != null)
            {
                for (int i = 0; i < triggers.Length; i++)
                {
                    triggers[i].TryGrantReward();
                }
            }
        }
        catch (Exception ex)
        {
            DebugLog.LogException(ex);
        }
    }

    private void RaiseByIdInternal(int id)
    {
        try
        {
            if (triggers != null)
            {
                for (int i = 0; i < triggers.Length; i++)
                {
                    if (triggers[i].conditionType == id)
                    {
                        triggers[i].TryGrantReward();
                    }
                }
            }
        }
        catch (Exception ex)
        {
            DebugLog.LogException(ex);
        }
    }

    [Singleton]
    public static TriggerConfig Current
    {
        get
        {
            // A null load result is not cached, so the next read tries loading again.
            if (_current == null)
            {
                _current = AppEnvironment.LoadPersistent<TriggerConfig>(StringTable.Get(-474680959));
            }
            return _current;
        }
        set
        {
            if (value != null)
            {
                _current = value;
                AppEnvironment.SavePersistent<TriggerConfig>(_current, StringTable.Get(-474680959));
            }
        }
    }
}
