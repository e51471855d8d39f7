/*
 * Renders a running battle. It mirrors the battle engine's unit collection as ArmyUnitView objects
 * keyed by unit ID, counts down a playback timer, and shows a unit counter against the battle
 * field's unit cap. The constructor clears shared effect and ammo state, builds the root object
 * and grid, locks a high frame rate and registers for update stage Second, so OnUpdate refreshes
 * the timer and counter each tick. Engine add and remove notifications are copied and handed to
 * UpdateManager.BeginInvoke, and a one-shot finished event fires when time runs out or a removal
 * leaves a side with nothing to fight. Disposing undoes each of these steps.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using SH.Model;
using SH.View;
using UnityEngine;
using Object = System.Object;

public sealed partial class BattleFieldView : DisposableObject, IUpdatable, IUnitLocator
{
	/// <summary>
	/// Guards the finished event so it is raised at most once.
	/// </summary>
	private Boolean m_Finished;
	/// <summary>
	/// Length in milliseconds that the countdown runs against; it starts at ReconnectWindowMs.
	/// </summary>
	private Int64 m_PlaybackMSecs;
	private UILabel m_TimeLabel;
	private UILabel m_UnitCounter;
	private GameObject m_BattleFieldRoot;
	private IBattleContext m_BattleField;
	/// <summary>
	/// Troops the player brings. Null disables the defeat and only-traps check, so only the timer
	/// can end the battle.
	/// </summary>
	private Troop[] m_PlayerTroops;
	private GridHighlight m_Grid;
	private Boolean m_DebugAi;
	/// <summary>
	/// Unit views keyed by the engine's UnitID. Only IArmyUnit states get an entry, and an ID that
	/// is already present is ignored.
	/// </summary>
	private Dictionary<Int32, ArmyUnitView> m_Units;
	/// <summary>
	/// Count shown on the last counter update, used to detect a change and pulse the counter.
	/// </summary>
	private Int32 m_LastMaxUnits;
	/// <summary>
	/// UTC time the count last changed; the pulse tween is switched off once a second passes
	/// without a change.
	/// </summary>
	private DateTime m_LastMaxUnitsTime;

	public BattleFieldView(
		IBattleContext battleField,
		Troop[] playerTroops,
		GameObject counterRoot,
		Material terrainMaterial,
		Boolean debugAi)
	{
		m_FinishedEvent = new DisposableEvent();
		// Shared explosion, effect and ammo pool state is cleared so nothing from an earlier
		// battle carries over into this one.
		ExplosionView.ClearExplosionMap();
		EffectSpawner.ClearActiveEffects();
		AmmoEmitter.AmmoPool.ClearPool();

		m_TimeLabel = counterRoot.GetChild<UILabel>(StringTable.Get(-474656800), StringTable.Get(-474697184), StringTable.Get(-474622543));
		m_UnitCounter = counterRoot.GetChild<UILabel>(StringTable.Get(-474656800), StringTable.Get(-474628152), StringTable.Get(-474631756));

		m_Finished = false;
		m_PlayerTroops = playerTroops;
		m_DebugAi = debugAi;

		m_BattleField = battleField;
		// Removed again in _DisposeInternal. The handler only queues work, so views are never
		// changed inside the engine's own notification.
		m_BattleField.Engine.CollectionChanged += _OnCollectionChanged;

		m_Units = new Dictionary<Int32, ArmyUnitView>();

		// Battle field root.
		m_BattleFieldRoot = new GameObject(StringTable.Get(-474689869));

		// Grid highlight over the battle field.
		m_Grid = new GridHighlight(m_BattleFieldRoot.transform, terrainMaterial);
		m_Grid.SetTileSize(ScreenGeometry.tileSize);
		m_Grid.SetMiddleAlpha(0.2f);
		// Moves the highlight 5 units toward the camera and back by half a tile on X and Z; with a
		// tile size of 2 that is a shift of (-1, 0, -1) plus the camera offset.
		m_Grid.GetHighlightObject().transform.localPosition += -GameViewHelper.GetCameraForward() * 5f - new Vector3(ScreenGeometry.tileSize / 2f, 0f, ScreenGeometry.tileSize / 2f);
		m_Grid.SetActive(true);

		// The lock is released only long enough to switch to high FPS and is then set again;
		// _DisposeInternal releases it and switches back to low FPS.
		FPSController.FPSLocked = false;
		FPSController.SwitchToHighFPS();
		FPSController.FPSLocked = true;

		UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);

		SetRemainingTime(GameSettings2.Current.ReconnectWindowMs);

		// Runs one update straight away so the timer and counter labels are filled before the
		// first tick.
		OnUpdate();
	}

	private DisposableEvent m_FinishedEvent;

	public void AddFinishedListener(Action callback)
	{
		this.m_FinishedEvent.Register(callback);
	}

	public void RemoveFinishedListener(Action callback)
	{
		this.m_FinishedEvent.Unregister(callback);
	}

	public Int64 GetRemainingTime()
	{
		return m_PlaybackMSecs;
	}

	public void SetRemainingTime(Int64 value)
	{
		m_PlaybackMSecs = value;
	}

	public ICollection<ArmyUnitView> GetUnits()
	{
		return m_Units.Values;
	}

	public Boolean IsGridVisible()
	{
		return m_Grid != null && m_Grid.IsActive();
	}

	public void SetGridVisible(Boolean visible)
	{
		if (m_Grid != null)
		{
			m_Grid.SetActive(visible);
		}
	}

	private Boolean _HasNoPlayerTroops()
	{
		return m_PlayerTroops == null;
	}

	/// <summary>
	/// Returns null after dispose, or when no view exists for the ID, for example when the unit's
	/// add is still queued or the unit is not an IArmyUnit.
	/// </summary>
	public IVectorProvider LookupUnit(Int32 unitId)
	{
		IVectorProvider result = null;
		ArmyUnitView unit;
		if (!IsDisposed && m_Units.TryGetValue(unitId, out unit))
		{
			result = unit;
		}
		return result;
	}

	public void OnUpdate()
	{
		_UpdateTimer();
		_UpdateUnitCounter();
	}

	private void _AddUnit(IUnitState state)
	{
		var unit = state as IArmyUnit;
		if (unit != null && !m_Units.ContainsKey(state.UnitID))
		{
			// The view is placed 1.5 tiles toward the camera, against the camera's forward
			// direction.
			m_Units.Add(state.UnitID, new ArmyUnitView(unit, m_BattleFieldRoot.transform, this, GameViewHelper.GetCameraForward() * ScreenGeometry.tileSize * -1.5f, m_DebugAi));
			// The counter counts only tag 1 units, so only those additions can change it.
			if (state.UnitTag == 1)
			{
				_UpdateUnitCounter();
			}
		}
	}

	public void PlayHitEffect(Vector3 position)
	{
		_SpawnEffect(StringTable.Get(-474696325), position);
	}

	public void ShowExplosion(Vector3 position)
	{
		// The explosion is raised two tiles above the given point and uses battle field value 15
		// together with the shared ammo pool.
		ExplosionView.NotifyExplosion(position + 2f * ScreenGeometry.tileSize * Vector3.up, m_BattleField.GetValue(15), AmmoEmitter.AmmoPool, m_BattleFieldRoot.transform);
	}

	public void PlaySmokeEffect(Vector3 position)
	{
		_SpawnEffect(StringTable.Get(-474696369), position);
	}

	public void UpdateGridVisibility()
	{
		if (m_Grid != null)
		{
			// Pushes the current attacker grid into the highlight; nothing happens once
			// _DisposeInternal has cleared the grid.
			m_Grid.SetGridData(m_BattleField.AttackerGrid);
		}
	}

	/// <summary>
	/// Undoes the constructor in turn: frame rate lock, update registration, grid, finished event,
	/// engine subscription, and then every unit view.
	/// </summary>
	protected override void _DisposeInternal()
	{
		FPSController.FPSLocked = false;
		FPSController.SwitchToLowFPS();
		UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
		ResourceHelper.DestroyAndClear(ref m_Grid);
		m_FinishedEvent.Dispose();
		if (m_BattleField != null)
		{
			m_BattleField.Engine.CollectionChanged -= _OnCollectionChanged;
			// Nulling the field stops a second dispose from unsubscribing again.
			m_BattleField = null;
		}
		foreach (ArmyUnitView unit in m_Units.Values)
		{
			unit.Dispose();
		}
		m_Units.Clear();
	}

	private void _NotifyFinished()
	{
		if (!m_Finished)
		{
			m_Finished = true;
			m_FinishedEvent.Invoke();
		}
	}

	private void _UpdateTimer()
	{
		// Elapsed engine time is clamped at zero, so a current time before the start cannot
		// lengthen the countdown. For example, 30000 ms of playback with 12500 ms elapsed shows
		// 17.5 seconds.
		Int64 elapsed = Math.Max(0L, m_BattleField.Engine.GetCurrentTime() - m_BattleField.Engine.GetStartTime());
		if (elapsed < m_PlaybackMSecs)
		{
			m_TimeLabel.text = TextHelper.FormatSeconds((m_PlaybackMSecs - elapsed) / 1000f);
		}
		else
		{
			// Once time is up, the label stays at zero and the callback is dropped, so this branch
			// runs only once before the finished event fires.
			m_TimeLabel.text = TextHelper.FormatSeconds(0f);
			UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
			_NotifyFinished();
		}
	}

	private void _UpdateUnitCounter()
	{
		Int32 count = m_BattleField.CountUnits(1);
		// Clamped to the range 0 to MaxUnitsOnBattleField. With 12 counted and a cap of 10, the
		// counter shows 10 and turns orange.
		count = Math.Max(0, Math.Min(count, m_BattleField.MaxUnitsOnBattleField));
		m_UnitCounter.text = String.Format(StringTable.Get(-474625815), count, m_BattleField.MaxUnitsOnBattleField);
		Color color;
		if (count < m_BattleField.MaxUnitsOnBattleField)
		{
			color = Color.white;
		}
		else
		{
			color = GameViewHelper.GetOrangeColor();
		}
		m_UnitCounter.color = color;
		TweenScale tween = m_UnitCounter.GetComponent<TweenScale>();
		// A change in the count starts the scale tween, and the tween stops once the count has
		// stayed the same for a second. The first update compares against 0, so a nonzero starting
		// count also pulses.
		if (m_LastMaxUnits != count)
		{
			tween.enabled = true;
			m_LastMaxUnitsTime = DateTime.UtcNow;
		}
		else if ((DateTime.UtcNow - m_LastMaxUnitsTime).TotalSeconds >= 1d)
		{
			tween.enabled = false;
		}
		m_LastMaxUnits = count;
	}

	private void _SpawnEffect(String prefabName, Vector3 position)
	{
		RecyclableGameObject.Create(AmmoEmitter.AmmoPool, prefabName, m_BattleFieldRoot.transform).transform.localPosition = position;
	}

	private void _OnCollectionChanged(Object sender, CollectionChangedEventArgs e)
	{
		// Only Add and Remove are handled; any other action is ignored.
		switch (e.Action)
		{
			case NotifyCollectionChangedAction.Add:
				_OnUnitsAdded(e.NewItems as List<IUnitState>);
				break;

			case NotifyCollectionChangedAction.Remove:
				_OnUnitsRemoved(e.OldItems as List<IUnitState>);
				break;
		}
	}

	private void _OnUnitsAdded(List<IUnitState> units)
	{
		var context = new AddedUnitsContext();
		context.Owner = this;
		// The list is copied before deferral so later changes to the engine's list do not change
		// what Apply sees.
		context.Units = new List<IUnitState>(units);
		// Applied later through UpdateManager.BeginInvoke instead of directly inside the engine's
		// event.
		UpdateManager.BeginInvoke(new Action(context.Apply));
	}

	private void _OnUnitsRemoved(List<IUnitState> units)
	{
		var context = new RemovedUnitsContext();
		context.Owner = this;
		context.Units = new List<IUnitState>(units);
		UpdateManager.BeginInvoke(new Action(context.Apply));
	}

	/// <summary>
	/// The player counts as defeated only when no tag 1 unit is left on the field and every player
	/// troop has an Amount of zero or less; troops still in reserve keep the battle going.
	/// </summary>
	private Boolean _IsPlayerDefeated()
	{
		Boolean result = m_BattleField.Engine.GetUnitsByTag(1).Count == 0;
		if (result)
		{
			for (Int32 i = 0; i < m_PlayerTroops.Length; i++)
			{
				if (m_PlayerTroops[i].Amount > 0L)
				{
					result = false;
					break;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// True when no tag 2 state is an IArmyUnit that is not a trap. This includes the case with no
	/// tag 2 units at all, and states that are not IArmyUnit are skipped.
	/// </summary>
	private Boolean _AreOnlyTrapsLeft()
	{
		Boolean result = true;
		IArmyUnit unit;
		Dictionary<Int32, IUnitState> units = m_BattleField.Engine.GetUnitsByTag(2);
		foreach (IUnitState state in units.Values)
		{
			unit = state as IArmyUnit;
			if (unit != null && !unit.ArmyUnitInfo.IsTrap)
			{
				result = false;
				break;
			}
		}
		return result;
	}

	private sealed partial class AddedUnitsContext
	{
		internal List<IUnitState> Units;
		internal BattleFieldView Owner;

		public AddedUnitsContext()
		{
		}

		internal void Apply()
		{
			// The whole batch is skipped if the view was disposed before the queued call ran.
			if (!Owner.IsDisposed)
			{
				for (Int32 i = 0; i < Units.Count; i++)
				{
					Owner._AddUnit(Units[i]);
				}
			}
		}
	}

	private sealed partial class RemovedUnitsContext
	{
		internal List<IUnitState> Units;
		internal BattleFieldView Owner;

		public RemovedUnitsContext()
		{
		}

		/// <summary>
		/// Drops the views of the removed units. The battle is over once the player has nothing
		/// left to fight with, or only traps are left on the other side.
		/// </summary>
		internal void Apply()
		{
			if (Owner.IsDisposed)
			{
				return;
			}
			ArmyUnitView view;
			for (Int32 i = 0; i < Units.Count; i++)
			{
				// IDs without a view, such as non-army units or units already removed, are
				// skipped.
				if (Owner.m_Units.TryGetValue(Units[i].UnitID, out view))
				{
					Owner.m_Units.Remove(Units[i].UnitID);
					view.Dispose();
				}
			}
			// The counter is refreshed once for the whole batch, not once per unit.
			Owner._UpdateUnitCounter();
			// The end check needs a player troop array; _NotifyFinished ignores a second call if
			// the timer has already ended the battle.
			if (!Owner._HasNoPlayerTroops() && (Owner._IsPlayerDefeated() || Owner._AreOnlyTrapsLeft()))
			{
				Owner._NotifyFinished();
			}
		}
	}
}
