/*
 * Runs deferred actions and periodic IUpdatable callbacks from one persistent singleton component.
 * Static calls reach it through _EnsureInstance, queuing ScheduledActions or adding callbacks to
 * per-second or per-tenth-second lists under a lock on the instance. The work is driven not by
 * Update but by InvokeRepeating, which calls Cache, and so OnUpdate, every 0.1 s; Update only
 * refreshes the cached game time that BeginInvoke uses for deadlines. OnUpdate collects what is
 * due under the lock, runs it afterwards, and logs any exception before moving on to the next
 * item.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Mineria.Utils
{
	public partial class UpdateManager : MonoBehaviour
	{
		private static UpdateManager s_instance;
	
		private List<ScheduledAction> _rgActions = new List<ScheduledAction>();
		private List<ScheduledAction> _rgActionsDue = new List<ScheduledAction>();
		
		private List<IUpdatable> _rgSecond = new List<IUpdatable>();
		private List<IUpdatable> _rgDecisecond = new List<IUpdatable>();
		private List<IUpdatable> _rgCallbackDue = new List<IUpdatable>();
		
		private bool _isDisabled=false;
		private float _LastDecisecondUpdate=0;
		private float _LastSecondUpdate=0;

		/// <summary>
		/// Called when the script instance is loaded.
		/// </summary>
		private void Awake()
		{
			// Keeps the first instance alive across scene loads and destroys the whole GameObject
			// of any later duplicate.
			if (s_instance == null)
			{
				s_instance = this;
				DontDestroyOnLoad(gameObject);
			}
			else if (s_instance != this)
			{
				Destroy(gameObject);
			}
		}

		/// <summary>
		/// Registers a callback to the given update stage.
		/// </summary>
		public static void RegisterCallback(IUpdatable callback, UpdateStage queue = UpdateStage.Second)
		{
			if (_EnsureInstance())
			{
				lock (s_instance)
				{
					switch(queue)
					{
						case UpdateStage.Second:
							// Contains keeps one entry per callback per stage, though the same
							// callback may sit in both stages.
							if (!(s_instance._rgSecond.Contains(callback)))
							{
								s_instance._rgSecond.Add(callback);
							}
							break;
						
						case UpdateStage.Decisecond:
							if (!(s_instance._rgDecisecond.Contains(callback)))
							{
								s_instance._rgDecisecond.Add(callback);
							}
							break;
					}
				}
			}
		}
		
		/// <summary>
		/// Unregisters a callback from the given update stage.
		/// </summary>
		public static void UnregisterCallback(IUpdatable callback, UpdateStage queue = UpdateStage.Second)
		{
			if (_EnsureInstance())
			{
				lock (s_instance)
				{
					switch (queue)
					{
						case UpdateStage.Second:
							s_instance._rgSecond.Remove(callback);
							break;
						
						case UpdateStage.Decisecond:
							s_instance._rgDecisecond.Remove(callback);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Begins the invoke.
		/// </summary>
		/// <param name="action">Action.</param>
		public static object BeginInvoke(System.Action action)
		{
			// Returns the ScheduledAction as an opaque token for CancelInvoke, or null when no
			// instance can be obtained.
			ScheduledAction ret = null;
			if (_EnsureInstance())
			{
				// The deadline is the cached game time, so the action runs on a later OnUpdate
				// tick, never inside this call.
				ret = new ScheduledAction
				{
					Callback = action,
					ExecuteTime = s_CachedGameTime
				};
				
				if (_EnsureInstance())
				{
					lock (s_instance)
					{
						s_instance._rgActions.Add(ret);
					}
				}
			}
			
			return ret;
		}

		/// <summary>
		/// Begins the invoke.
		/// </summary>
		/// <param name="action">Action.</param>
		/// <param name="delay">Delay.</param>
		public static object BeginInvoke(System.Action action, float delay)
		{
			ScheduledAction ret = null;
			if (_EnsureInstance())
			{
				ret = new ScheduledAction
				{
					Callback = action,
					ExecuteTime = s_CachedGameTime + delay
				};
				
				lock (s_instance)
				{
					s_instance._rgActions.Add(ret);
				}
			}
				
			return ret;
		}

		/// <summary>
		/// Cancels the invoke.
		/// </summary>
		/// <param name="token">Token.</param>
		public static void CancelInvoke(object token)
		{
			// Anything that is not a token from BeginInvoke, including null, is ignored; a token
			// that has already run is no longer listed, so cancelling it does nothing.
			if (_EnsureInstance())
			{
				ScheduledAction t = token as ScheduledAction;
				if (t != null)
				{
					lock (s_instance)
					{
						s_instance._rgActions.Remove(t);
					}
				}
			}
		}

		/// <summary>
		/// Begins the coroutine.
		/// </summary>
		/// <param name="routine">Routine.</param>
		public static Coroutine BeginCoroutine(IEnumerator routine)
		{
			if (_EnsureInstance())
			{
				lock (s_instance)
				{
					// The coroutine is owned by the manager component, so its lifetime follows
					// that object rather than the caller's.
					return s_instance.StartCoroutine(routine);
				}
			}

			return null;
		}

		/// <summary>
		/// Clear all scheduled and repeated actions.
		/// </summary>
		public static void Clear()
		{
			if (_EnsureInstance())
			{
				lock (s_instance)
				{
					// Items already moved into the due lists during the current tick are not
					// touched and still run.
					s_instance._rgSecond.Clear();
					s_instance._rgDecisecond.Clear();
					s_instance._rgActions.Clear();
				}
			}
		}

		/// <summary>
		/// private methods.
		/// </summary>
		private static object s_lock = new object();
		
		private static bool _EnsureInstance()
		{
			if (Equals(s_instance, null))
			{
				lock (s_lock)
				{
					// Prevents race condition on instance
					if (Equals(s_instance, null))
					{
						s_instance = ResourceHelper.FindOrCreateSingleton<UpdateManager>();
					}
				}
			}

			return !Equals(s_instance, null);
		}

		/// <summary>
		/// MonoBehaviour methods
		/// </summary>
		private void Start()
		{
			InvokeRepeating("Cache", 0.1f, 0.1f);
			s_CachedGameTime = Time.time;
		}

		/// <summary>
		/// Time.time as of this component's last Update or Start, readable from static calls.
		/// </summary>
		private static float s_CachedGameTime;
		public static float GameTime
		{
			get { return s_CachedGameTime; }
		}
		private void Update()
		{
			s_CachedGameTime = Time.time;
		}

		private void OnEnable()
		{
			if (s_instance == null)
			{
				s_instance = this;
			}
		}
		
		private void OnDestroy()
		{
			// Clearing the reference lets the next static call find or create a fresh instance.
			if (s_instance == this)
			{
				s_instance = null;
			}
		}
		
		public static bool IsPaused
		{
			// Reading this property can also create the instance.
			get { return _EnsureInstance() && s_instance._isDisabled; }
			set
			{
				if (_EnsureInstance())
				{
					lock(s_instance)
					{
						s_instance._isDisabled = value;
					}
				}
			}
		}
		
		private void OnUpdate()
		{
			lock (this)
			{
				// While paused, nothing becomes due: scheduled actions keep waiting, and those
				// whose time has passed fire on the first tick after unpausing.
				if (!_isDisabled)
				{
					// Ticks come every 0.1 s, so the per-second list runs on the first tick at
					// least 1 s after its previous run, measured from that tick rather than a
					// fixed grid.
					if (Time.time - _LastSecondUpdate >= 1f)
					{
						_LastSecondUpdate = Time.time;
						_rgCallbackDue.AddRange(_rgSecond);
					}
					
					if (Time.time - _LastDecisecondUpdate >= 0.1f)
					{
						_LastDecisecondUpdate = Time.time;
						_rgCallbackDue.AddRange(_rgDecisecond);
					}
					
					// remove due actions;
					for (int i=0; i<_rgActions.Count;)
					{
						if (_rgActions[i].ExecuteTime <= Time.time)
						{
							_rgActionsDue.Add(_rgActions[i]);
							_rgActions.RemoveAt(i);
						}
						else
						{
							i++;
						}
					}
				}
			}
			
			// Due items run outside the lock, so a callback can schedule or register more work;
			// new actions go into _rgActions and run on a later tick.
			for (int i = 0; i < _rgActionsDue.Count; i++)
			{
				try
				{
					_rgActionsDue[i].Callback();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			
			_rgActionsDue.Clear();
			
			for (int i = 0; i < _rgCallbackDue.Count; i++)
			{
				try
				{
					_rgCallbackDue[i].OnUpdate();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			
			_rgCallbackDue.Clear();
		}

		/// <summary>
		/// The two repeat rates of RegisterCallback.
		/// </summary>
		public enum UpdateStage
		{
			Second,
			Decisecond,
		}

		/// <summary>
		/// Runs every 0.1 s (InvokeRepeating in Start).
		/// </summary>
		private void Cache()
		{
			// Cache is reached only through its name string in Start's InvokeRepeating, so every
			// tick depends on that name matching.
			OnUpdate();
		}

		/// <summary>
		/// CancelInvoke removes by reference, so each BeginInvoke call yields a distinct token.
		/// </summary>
		private sealed class ScheduledAction
		{
			public System.Action Callback;
			public float ExecuteTime;
		}
	}
}
