using Mineria.Data;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

/// <summary>
/// Represents a combat state.
/// </summary>
public sealed class GameEventQueue : DisposableObject, IUnitCollection, INotifyCollectionChanged
{
    /// <summary>
    /// Initializes a new local instance of the GameEventQueue class.
    /// </summary>
    /// <param name="interval">The duration of a tick.</param>
    /// <param name="unitDatabase">The unit lookup.</param>
    /// <param name="slots">The receiver of the timing values.</param>
    public static IUnitCollection Create(int interval, IUnitLookup unitDatabase, ISlotIndexed slots)
    {
        return new GameEventQueue(interval, unitDatabase, slots);
    }
    
    /// <summary>
    /// Holds a flag indicating whether the combat is
    /// started.
    /// </summary>
    private bool isStarted;
    
    /// <summary>
    /// Holds a flag indicating whether the combat was started in server style.
    /// </summary>
    private bool isTerminated;

    /// <summary>
    /// Holds a flag indicating whether the continuation event was
    /// sent.
    /// </summary>
    private bool isTerminateEventSent;

    /// <summary>
    /// Holds the unit lookup.
    /// </summary>
    private IUnitLookup unitDatabase;

    /// <summary>
    /// Holds the units waiting for their next update.
    /// </summary>
    private BinaryHeap<IUnitState> updateHeap;

    /// <summary>
    /// Holds the future events to dispatch.
    /// </summary>
    private BinaryHeap<TimedEntry> eventHeap;

    /// <summary>
    /// Holds the processed combat events.
    /// </summary>
    private List<TimedEntry> combatTaskChange;

    /// <summary>
    /// Holds the units in the combat;
    /// </summary>
    private Dictionary<int, Dictionary<int, IUnitState>> units;
    
    /// <summary>
    /// Holds the combat thread.
    /// </summary>
    private Thread combatThread;

    /// <summary>
    /// Holds the current combat time inside the combat.
    /// </summary>
    private long combatTime;

    /// <summary>
    /// Holds the time from which the timing values are reported.
    /// </summary>
    private long startTime;

    /// <summary>
    /// Holds the duration of a tick.
    /// </summary>
    private int combatInterval;

    /// <summary>
    /// Holds the tick value the combat was started with.
    /// </summary>
    private int ticks;

    /// <summary>
    /// Holds the name of the interval the combat was started with.
    /// </summary>
    private string intervalName;

    /// <summary>
    /// Holds the unique ID.
    /// </summary>
    private int currentUniqueID;

    /// <summary>
    /// Holds the receiver of the timing values.
    /// </summary>
    private ISlotIndexed slots;

    /// <summary>
    /// Holds the current custom hash counter.
    /// </summary>
    private int customHash;

    /// <summary>
    /// Holds the random generator.
    /// </summary>
    private RandomSource random;

    /// <summary>
    /// Holds the handler for the collection changes.
    /// </summary>
    private DisposableEvent collectionChanged = new DisposableEvent();

    /// <summary>
    /// Holds the handler for the combat started event.
    /// </summary>
    private DisposableEvent combatStartedEvent = new DisposableEvent();

    /// <summary>
    /// Holds the handler for the combat end event.
    /// </summary>
    private DisposableEvent combatEndEvent = new DisposableEvent();

    /// <summary>
    /// Holds the handler for the combat task scheduling.
    /// </summary>
    private DisposableEvent combatTaskEvent = new DisposableEvent();

    /// <summary>
    /// Initializes a new instance of the <see cref="GameEventQueue"/> class.
    /// </summary>
    /// <param name="interval">The duration of a tick.</param>
    /// <param name="lookup">The unit lookup.</param>
    /// <param name="slotIndexed">The receiver of the timing values.</param>
    private GameEventQueue(int interval, IUnitLookup lookup, ISlotIndexed slotIndexed)
    {
        combatInterval = interval;
        unitDatabase = lookup;
        slots = slotIndexed;
        random = new RandomSource();
    }

    /// <summary>
    /// Returns the time from which the timing values are reported.
    /// </summary>
    public long GetStartTime()
    {
        return startTime;
    }

    /// <summary>
    /// Returns the current combat time.
    /// </summary>
    public long GetCombatTime()
    {
        return combatTime;
    }

    /// <summary>
    /// Returns the duration of a tick.
    /// </summary>
    public int GetInterval()
    {
        return combatInterval;
    }

    /// <summary>
    /// Returns the tick value the combat was started with.
    /// </summary>
    public int GetTicks()
    {
        return ticks;
    }

    /// <summary>
    /// Returns the name of the interval the combat was started with.
    /// </summary>
    public string GetIntervalName()
    {
        return intervalName;
    }

    /// <summary>
    /// Returns the current timing value.
    /// </summary>
    public int GetTimingValue()
    {
        return slots.GetSlot();
    }

    /// <summary>
    /// Sets the current timing value.
    /// </summary>
    /// <param name="value">The new value.</param>
    public void SetSpeed(int value)
    {
        slots.SetSlot(value);
    }

    /// <summary>
    /// Returns the next unique identifier.
    /// </summary>
    public int AllocateUnitId()
    {
        lock (this)
        {
            // Post-increment under the lock: the first caller after a start gets 0, and concurrent
            // callers never share a value.
            return currentUniqueID++;
        }
    }

    /// <summary>
    /// Returns the next custom hash.
    /// </summary>
    public int GetCurrentTick()
    {
        lock (this)
        {
            return customHash++;
        }
    }

    /// <summary>
    /// Returns the next random value.
    /// </summary>
    public int NextRandom()
    {
        int value = random.Next();
        return value;
    }

    /// <summary>
    /// Returns a random fraction between 0 and 1.
    /// </summary>
    public Fix64 GetRandomFraction()
    {
        // The random value is reduced to six digits and divided by one million, so 123456789 gives
        // 0.456789; the result is in [0, 1). A negative raw value would give a negative fraction.
        return (Fix64)(NextRandom() % 1000000) / (Fix64)1000000;
    }

    /// <summary>
    /// Returns whether the combat was started in server style.
    /// </summary>
    public bool IsTerminated()
    {
        return isTerminated;
    }

    /// <summary>
    /// Returns whether the combat is running.
    /// </summary>
    public bool IsReady()
    {
        return isStarted;
    }

    /// <summary>
    /// Raised when units are added or removed.
    /// </summary>
    public event EventHandler<CollectionChangedEventArgs> CollectionChanged
    {
        add { collectionChanged.Register(value); }
        remove { collectionChanged.Unregister(value); }
    }
    
    /// <summary>
    /// Registers an handler for the combat started event.
    /// </summary>
    /// <param name="handler">The handler to register.</param>
    public void SetReadyHandler(Action handler)
    {
        combatStartedEvent.Register(handler);
    }
    
    /// <summary>
    /// Unregisters an handler for the combat started event.
    /// </summary>
    /// <param name="handler">The handler to unregister.</param>
    public void UnregisterCombatStarted(Action handler)
    {
        combatStartedEvent.Unregister(handler);
    }
    
    /// <summary>
    /// Registers an handler for the combat end event.
    /// </summary>
    /// <param name="handler">The handler to register.</param>
    public void SetEndHandler(Action handler)
    {
        combatEndEvent.Register(handler);
    }
    
    /// <summary>
    /// Unregisters an handler for the combat end event.
    /// </summary>
    /// <param name="handler">The handler to unregister.</param>
    public void SubscribeRemoved(Action handler)
    {
        combatEndEvent.Unregister(handler);
    }
    
    /// <summary>
    /// Registers an handler for the combat task event.
    /// </summary>
    /// <param name="handler">The handler to register.</param>
    public void SetCommandHandler(PayloadCallback handler)
    {
        combatTaskEvent.Register(handler);
    }
    
    /// <summary>
    /// Unregisters an handler for the combat task event.
    /// </summary>
    /// <param name="handler">The handler to unregister.</param>
    public void UnregisterCombatTask(PayloadCallback handler)
    {
        combatTaskEvent.Unregister(handler);
    }
    
    /// <summary>
    /// Starts the combat in server style, catching up after a delay.
    /// </summary>
    /// <param name="combatTasks">The tasks of the combat.</param>
    /// <param name="ticks">The tick value to start with.</param>
    /// <param name="combatID">The name of the interval.</param>
    /// <param name="delay">The delay in seconds.</param>
    public long ProcessBattleActions(TimedEntry[] combatTasks, int ticks, string combatID, int delay)
    {
        long combatTime = 0;
        long combatEndtime = 0;
        long latestTime = 0;
        int maxHash = 0;

        if (combatTasks != null)
        {
            foreach (TimedEntry combatTask in combatTasks)
            {
                // Order 5 marks the continuation point, whose timestamp becomes the reference
                // combat time for the catch-up.
                if (combatTask.Order == 5)
                {
                    combatTime = combatTask.Timestamp;
                }
                if (combatTask.Order == 4)
                {
                    combatEndtime = combatTask.Timestamp;
                }

                latestTime = Math.Max(latestTime, combatTask.Timestamp);

                maxHash = Math.Max(maxHash, combatTask.Priority);
            }
        }
        // Without an end event, a synthetic one is added 5000 after the latest task with a
        // priority above every existing one, so the thread always has an end; a null task array
        // gets only that end.
        if (combatEndtime == 0)
        {
            combatEndtime = latestTime + 5000;
            var taskList = new List<TimedEntry>(combatTasks ?? new TimedEntry[0]);
            taskList.Add(new TimedEntry()
            {
                Timestamp = latestTime + 5000,
                Priority = maxHash + 1,
                Order = 4,
            });
            combatTasks = taskList.ToArray();
        }

        // Reporting starts delay seconds before the continuation point, for example continuation
        // 20000 with delay 3 gives startTime 17000.
        StartCombatThread(combatTasks, ticks, combatID, true, combatTime - delay * 1000);

        // Returns the length from continuation to end, for example end 25000 minus continuation
        // 20000 gives 5000.
        return (combatEndtime - combatTime);
    }
    
    /// <summary>
    /// Starts the combat in the current tick from the start.
    /// </summary>
    public void Start(TimedEntry[] combatTasks, int ticks, string intervalName)
    {
        StartCombatThread(combatTasks, ticks, intervalName, false, 0);
    }

    /// <summary>
    /// Starts the combat thread related things.
    /// </summary>
    /// <param name="combatTasks">The tasks of the combat.</param>
    /// <param name="ticks">The tick value to start with.</param>
    /// <param name="intervalId">The name of the interval.</param>
    /// <param name="serverStyle">A value indicating whether the server style combat is to be used.</param>
    /// <param name="startTime">The time from which the timing values are reported.</param>
    private void StartCombatThread(TimedEntry[] combatTasks, int ticks, string intervalId, bool serverStyle, long startTime)
    {
        // The previous run is stopped and waited for before the new state is set.
        Stop();

        combatTime = 0;
        this.startTime = startTime;
        currentUniqueID = 0;
        customHash = 0;
        isStarted = true;
        isTerminated = serverStyle;
        isTerminateEventSent = false;
        this.ticks = ticks;
        intervalName = intervalId;
        updateHeap = new BinaryHeap<IUnitState>();
        eventHeap = new BinaryHeap<TimedEntry>();
        combatTaskChange = new List<TimedEntry>();
        units = new Dictionary<int,Dictionary<int,IUnitState>>();
        // The generator is reseeded with the tick value so that a run started with the same ticks
        // yields the same random sequence.
        random.SetSeed(this.ticks);

        if (combatTasks != null)
        {
            foreach(TimedEntry task in combatTasks)
            {
                eventHeap.Insert(task);
            }
        }
        
        combatThread = new Thread(CalculateCombatThread);
        combatThread.Start();
    }
    
    /// <summary>
    /// Stops the combat without sending any terminate event.
    /// </summary>
    public void Stop()
    {
        isStarted = false;
        // The loop ends after finishing its current tick, when it sees isStarted false.
        if (combatThread != null)
        {
            combatThread.Join();
        }
        combatThread = null;
    }

    /// <summary>
    /// Returns the current state objects for a combat pane.
    /// </summary>
    public RankGroup GetCombatState()
    {
        return new RankGroup()
        {
            order = ticks,
            label = intervalName,
            entries = combatTaskChange.ToArray(),
        };
    }
    
    /// <summary>
    /// Returns the units for a tag, creating the entry if needed.
    /// </summary>
    /// <param name="unitTag">The unit tag for which the units have to be returned.</param>
    public Dictionary<int, IUnitState> GetTeamUnits(int unitTag)
    {
        Dictionary<int, IUnitState> unitDictionary = null;

        // Lookup and insert happen under one lock so that two threads cannot create separate
        // dictionaries for the same tag.
        lock (units)
        {
            units.TryGetValue(unitTag, out unitDictionary);

            if (unitDictionary == null)
            {
                unitDictionary = new Dictionary<int, IUnitState>();
                units.Add(unitTag, unitDictionary);
            }
        }

        return unitDictionary;
    }

    /// <summary>
    /// Creates a custom event to create a unit.
    /// </summary>
    public void SendCommand(string type, int delay)
    {
        // The delay is counted in ticks: with an interval of 100 and a delay of 3, the event fires
        // at combatTime + 300.
        AddCombatTask(new TimedEntry()
        {
            Timestamp = combatTime + combatInterval * delay,
            Order = 1,
            Label = type,
            Priority = GetCurrentTick(),
        });
    }

    /// <summary>
    /// Creates a custom combat state change task for a specific unit.
    /// </summary>
    /// <param name="category">The identifier of the unit.</param>
    /// <param name="tag">The tag of the combat task change.</param>
    /// <param name="delay">The delay till the combat state change should be executed.</param>
    public void SendUnitCommand(int category, string tag, int delay)
    {
        AddCombatTask(new TimedEntry()
        {
            Timestamp = combatTime + combatInterval * delay,
            Order = 2,
            Slot = category,
            Label = tag,
            Priority = GetCurrentTick(),
        });
    }
    
    /// <summary>
    /// Returns the unit with the given identifier.
    /// </summary>
    /// <param name="unitId">The identifier of the unit.</param>
    public IUnitState GetCombatingObject(int unitId)
    {
        IUnitState unit = null;

        // Reads units under the same locks that adding and removing take and returns the first
        // match in any tag; null means no unit has that id.
        lock (units)
        {
            foreach (var unitChainDict in units.Values)
            {
                lock (unitChainDict)
                {
                    if (unitChainDict.TryGetValue(unitId, out unit))
                    {
                        break;
                    }
                }
            }
        }

        return unit;
    }

    /// <summary>
    /// Adds a unit to the combat.
    /// </summary>
    /// <param name="unit">The unit to add.</param>
    public void AddUnit(IUnitState unit)
    {
        // The unit is added to its tag and to the update heap before observers hear about it.
        UpdateSubTick(unit);

        if (unit.IsViewAware)
        {
            List<IUnitState> addedUnits = new List<IUnitState>();
            addedUnits.Add(unit);

            try
            {
                collectionChanged.Invoke(this, new CollectionChangedEventArgs()
                {
                    Action = NotifyCollectionChangedAction.Add,
                    OldItems = null,
                    NewItems = addedUnits,
                });
            }
            catch (Exception e)
            {
                DebugLog.LogException(e);
            }
        }
    }

    /// <summary>
    /// Updates the position of a unit in the update queue.
    /// </summary>
    /// <param name="unit">The unit that changed.</param>
    public void UpdateUnit(IUnitState unit)
    {
        lock (updateHeap)
        {
            updateHeap.Update(unit);
        }
    }

    /// <summary>
    /// Other names under which the callers reach the members above.
    /// </summary>
    public int __ne4b2eef9293ae67092c9f4c9()
    {
        return NextRandom();
    }

    public long GetCurrentTime()
    {
        return combatTime;
    }

    public int GetElapsedTime()
    {
        return (int)combatTime;
    }

    public long __ndab395425e3080e9796dd02d()
    {
        return combatTime;
    }

    public void __ndab395425e3080e9796dd02d(IUnitState unit)
    {
        UpdateUnit(unit);
    }

    public int __nd622e2bee2f56c1251329ac4()
    {
        return combatInterval;
    }

    public Dictionary<int, IUnitState> __nd622e2bee2f56c1251329ac4(int unitTag)
    {
        return GetTeamUnits(unitTag);
    }

    public Dictionary<int, IUnitState> GetUnitsByTag(int unitTag)
    {
        return GetTeamUnits(unitTag);
    }

    public Dictionary<int, IUnitState> GetUnits(int unitTag)
    {
        return GetTeamUnits(unitTag);
    }

    public void SetCarnageHandler(Action handler)
    {
        SetEndHandler(handler);
    }

    /// <summary>
    /// Disposes the old state.
    /// </summary>
    protected override void _DisposeInternal()
    {
        Stop();
        collectionChanged.Dispose();
        combatEndEvent.Dispose();
        combatTaskEvent.Dispose();
        combatStartedEvent.Dispose();
    }

    /// <summary>
    /// Schedules a combat task.
    /// </summary>
    private void AddCombatTask(TimedEntry combatEvent)
    {
        lock (eventHeap)
        {
            try
            {
                eventHeap.Insert(combatEvent);
                combatTaskEvent.Invoke(combatEvent);

                // In a local run the first scheduled task also adds a single order 5 continuation
                // marker at the current time, so a later server-style resume has a reference
                // point.
                if (!IsTerminated() && !isTerminateEventSent)
                {
                    combatEvent = new TimedEntry() { Timestamp = combatTime, Order = 5, Priority = GetCurrentTick() };
                    eventHeap.Insert(combatEvent);
                    combatTaskEvent.Invoke(combatEvent);
                    isTerminateEventSent = true;
                }
            }
            catch (Exception e)
            {
                DebugLog.LogException(e);
            }
        }
    }

    /// <summary>
    /// Adds a unit to the combat and the update queue.
    /// </summary>
    /// <param name="updatable">The updatable to add.</param>
    private void UpdateSubTick(IUnitState updatable)
    {
        var chainUnits = GetTeamUnits(updatable.UnitTag);

        lock (chainUnits)
        {
            chainUnits.Add(updatable.UnitID, updatable);
        }

        lock (updateHeap)
        {
            updateHeap.Insert(updatable);
        }

        updatable.ApplyDelta(combatTime);
    }

    /// <summary>
    /// Removes a unit from the combat.
    /// </summary>
    /// <param name="updatable">The updatable to remove.</param>
    private void StopUnit(IUnitState updatable)
    {
        var chainUnits = GetTeamUnits(updatable.UnitTag);

        lock (chainUnits)
        {
            chainUnits.Remove(updatable.UnitID);
        }

        updatable.RefreshTime(combatTime);
    }

    /// <summary>
    /// Calculates the combat events.
    /// </summary>
    /// <param name="state">Not used.</param>
    private void CalculateCombatThread(object state)
    {
        TimedEntry combatTask;
        IUnitState combatingUnit;
        Stopwatch watch = new Stopwatch();
        List<IUnitState> updatingList = new List<IUnitState>();
        List<IUnitState> viewUnits = new List<IUnitState>();
        List<IUnitState> updateList = new List<IUnitState>();
        TimedEntry combatEvent;

        do
        {
            watch.Start();

            #region PREPARE OBJECT UPDATES

            // Collect the units due for an update.
            lock (updateHeap)
            {
                // Every unit due at or before the current time is taken off the heap, so several
                // units can update in the same tick.
                while ((updateHeap.Count > 0) && (updateHeap.Root.UpdateTime <= combatTime))
                {
                    updatingList.Add(updateHeap.Delete());
                }
            }

            // Begin the update of the due units.
            foreach (IUnitState unit in updatingList)
            {
                try
                {
                    unit.BeginUpdate();
                    unit.MarkUpdated(combatTime);
                }
                catch (Exception e)
                {
                    DebugLog.LogException(e);
                }
            }

            #endregion
            #region PROCESS EVENTS AT THIS TIME

            // Here we process all the events happening now.
            do
            {
                combatTask = null;

                lock (eventHeap)
                {
                    // Events are taken one at a time under the lock, so tasks added while the loop
                    // runs are still handled within this tick if their time has come.
                    if ((eventHeap.Count > 0) && (eventHeap.Root.Timestamp <= combatTime))
                    {
                        combatTask = eventHeap.Delete();
                    }
                }

                if (combatTask != null)
                {
                    try
                    {
                        switch (combatTask.Order)
                        {
                            case 5: // We ignore this event, we need it for the continuation of combat.
                                break;
                            case 4: // End of the combat.
                                isStarted = false;
                                break;
                            case 1: // Create the unit from the lookup and add it to the combat.
                                combatingUnit = unitDatabase.LookupUnit(AllocateUnitId(), combatTask.Label);
                                UpdateSubTick(combatingUnit);

                                if (combatingUnit.IsViewAware)
                                {
                                    viewUnits.Add(combatingUnit);
                                }

                                break;
                            case 3: // Process a combat state change for the whole team.
                                var unitChainDic = GetTeamUnits(combatTask.Slot);

                                lock (unitChainDic)
                                {
                                    foreach (var unitChain in unitChainDic.Values)
                                    {
                                        unitChain.BeginUpdate();
                                        // The first unit of the tag that reports true ends the pass,
                                        // so the rest of the team is not updated for this event.
                                        bool checkNull = unitChain.TryUpdate(combatTime, combatTask.Label);
                                        unitChain.EndUpdate();
                                        if (checkNull) break;
                                    }
                                }

                                break;
                            case 2:
                                combatingUnit = GetCombatingObject(combatTask.Slot);

                                if (combatingUnit != null)
                                {
                                    combatingUnit.BeginUpdate();
                                    combatingUnit.TryUpdate(combatTime, combatTask.Label);
                                    combatingUnit.EndUpdate();
                                }

                                break;
                        }
                    }
                    catch (Exception e)
                    {
						DebugLog.LogException(e);
                    }

                    // Each processed event is recorded even if its handler threw, which keeps
                    // GetCombatState complete.
                    combatTaskChange.Add(combatTask);
                }
            } while (combatTask != null);

            #endregion
            #region PROCESS ALL PENDING UPDATES

            // Finish the update of the due units.
            foreach (IUnitState unit in updatingList)
            {
                try
                {
                    unit.SetUpdateTime(combatTime);
                    unit.EndUpdate();

                    // A unit whose next update time is not in the future is removed from the
                    // combat instead of being re-queued.
                    if (unit.UpdateTime > combatTime)
                    {
                        lock (updateHeap)
                        {
                            updateHeap.Insert(unit);
                        }
                    }
                    else
                    {
                        StopUnit(unit);

                        if (unit.IsViewAware)
                        {
                            updateList.Add(unit);
                        }
                    }
                }
                catch (Exception e)
                {
                    DebugLog.LogException(e);
                    unit.EndUpdate();
                    continue;
                }
            }

            #endregion
            #region NOTIFY CHANGES

            // Notify all collection changes
            if (viewUnits.Count > 0)
            {
                try
                {
                    collectionChanged.Invoke(this, new CollectionChangedEventArgs()
                    {
                        Action = NotifyCollectionChangedAction.Add,
                        OldItems = null,
                        NewItems = viewUnits,
                    });
                }
                catch (Exception e)
                {
                    DebugLog.LogException(e);
                }

                viewUnits.Clear();
            }

            if (updateList.Count > 0)
            {
                try
                {
                    collectionChanged.Invoke(this, new CollectionChangedEventArgs()
                    {
                        Action = NotifyCollectionChangedAction.Remove,
                        OldItems = updateList,
                        NewItems = null,
                    });
                }
                catch (Exception e)
                {
                    DebugLog.LogException(e);
                }

                updateList.Clear();
            }

            updatingList.Clear();

            #endregion
            #region UPDATE COMBAT TIME AND LOGGING

            watch.Stop();

            // Calculate the checksum every tenth tick.
            if ((combatTime / combatInterval) % 10 == 0)
            {
                Checksum();
            }

            // On the first tick send the combat started event.
            if (combatTime == 0)
            {
                try
                {
                    combatStartedEvent.Invoke();
                }
                catch (Exception e)
                {
                    DebugLog.LogException(e);
                }
            }

            // Advance the combat time by one tick.
            combatTime += combatInterval;

            // Report the execution time of the tick in milliseconds.
            if (combatTime >= startTime)
            {
                slots.SetSlotRange(combatTime, combatInterval, (int)watch.ElapsedMilliseconds);
            }

            watch.Reset();
            
            #endregion
        }
        while (isStarted);

        #region ADD COMBAT ENDED TASK

        try
        {
            // Add an end of combat task for a local combat.
            if (!IsTerminated())
            {
                combatEvent = new TimedEntry() { Timestamp = combatTime, Priority = GetCurrentTick(), Order = 4 };
                combatTaskChange.Add(combatEvent);
                combatTaskEvent.Invoke(combatEvent);
            }

            // Send an event in case the combat was ended.
            combatEndEvent.Invoke();
        }
        catch (Exception e)
        {
            DebugLog.LogException(e);
        }

        #endregion
    }

    /// <summary>
    /// Calculates the checksum.
    /// </summary>
    private void Checksum()
    {
        int sum = 17;

        lock (updateHeap)
        {
            foreach (IUnitState unit in updateHeap)
            {
                // The sum is combined over every queued unit's hash but is neither stored nor
                // returned.
                sum = GeometryUtil.CombineHash(sum, unit.Hash);
            }
        }
    }
}
