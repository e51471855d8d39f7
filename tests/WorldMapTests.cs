using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Mineria.Data;
using Mineria.HumanInput;
using SH.Model;
using Xunit;

/// <summary>
/// World map and war jobs J14 to J25, on the parts that run without a hidden string.
/// </summary>
// Signs players in through Player.Current, which other engine-state tests share.
[Collection("Engine")]
public class WorldMapTests
{
	// 200 x 200 tiles in sections of 10: 20 x 20 sections, homeland corners 3, temple 4, citadels 2.
	private static Continent Kingdom(string id, int kind = 0)
	{
		return new Continent
		{
			Id = id,
			Kind = kind,
			IsEnabled = true,
			Layout = new LabelledFieldsRecord { FirstValue = 200, SecondValue = 200, ThirdValue = 10, FourthValue = 10, FifthValue = 3, NValue = 4, OValue = 2 }
		};
	}

	// The map and the player load from saved data through hidden names, so tests put their own in place.
	private static WorldMap Install(params Continent[] continents)
	{
		var map = new WorldMap { kingdomContinents = continents, mapWidth = 200, mapHeight = 200 };
		typeof(WorldMap).GetField("_Current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, map);
		return map;
	}

	private static void SignIn(string id)
	{
		var player = (Player)RuntimeHelpers.GetUninitializedObject(typeof(Player));
		player.Id = id;
		typeof(Player).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, player);
	}

	// Takes away the map and the player that Install and SignIn put in place.
	private static void Reset()
	{
		typeof(WorldMap).GetField("_Current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		typeof(Player).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
	}

	private static MapCellInfo Section(string continent, int x, int y, int owner, int homelandFlags = 0)
	{
		return new MapCellInfo { continentId = continent, sectionX = x, sectionY = y, ownerFaction = owner, contestingFaction = owner, homelandFlags = homelandFlags };
	}

	// A 4 x 4 section grid; the corner sections carry factions 0 to 3 as the corners are numbered.
	private static ContinentMap2 Grid(string continent)
	{
		var sections = new MapCellInfo[4][];
		for (int x = 0; x < 4; x++)
		{
			sections[x] = new MapCellInfo[4];
			for (int y = 0; y < 4; y++)
			{
				sections[x][y] = Section(continent, x, y, -1);
			}
		}
		sections[0][0].ownerFaction = 0;
		sections[3][0].ownerFaction = 1;
		sections[3][3].ownerFaction = 2;
		sections[0][3].ownerFaction = 3;
		return new ContinentMap2 { continentKey = continent, sections = sections };
	}

	private static Army March(string id, string owner, int state, double secondsLeft, string targetOwner = null)
	{
		return new Army
		{
			ArmyID = id,
			State = state,
			Lord = new LordInfo { UserID = owner },
			DOB = ServerClock.GetServerNow().AddSeconds(-30),
			OperationReady = ServerClock.GetServerNow().AddSeconds(secondsLeft),
			Target = targetOwner == null ? null : new MapCell { Lord = new LordInfo { UserID = targetOwner } }
		};
	}

	private sealed class NoUnits : IUnitLookup, ISlotIndexed
	{
		public IUnitState LookupUnit(int unitId, string key) { return null; }
		public int GetSlot() { return 1; }
		public void SetSlot(int slot) { }
		public void SetSlotRange(long owner, int start, int end) { }
	}

	[Fact]
	public void J14_KingdomLayoutPlacesHomelandsTempleAndCitadels()
	{
		Continent kingdom = Kingdom("k1");
		kingdom.GridX = 2;
		kingdom.GridY = 1;
		try
		{
			Install(kingdom);
			Assert.Equal(20, kingdom.ContinentSectionWidth);
			Assert.Equal((8L, 8L, 4L), (kingdom.GetTempleRect().X, kingdom.GetTempleRect().Y, kingdom.GetTempleRect().Width));
			Assert.True(kingdom.IsInTemple(85, 85));
			Assert.False(kingdom.IsInTemple(79, 85));
			// Homeland corners by section: 0 top-left, 1 top-right, 2 bottom-right, 3 bottom-left.
			Assert.Equal(new[] { 0, 1, 2, 3, -1 }, new[] { kingdom.GetZoneIndex(1, 1), kingdom.GetZoneIndex(18, 1), kingdom.GetZoneIndex(18, 18), kingdom.GetZoneIndex(1, 18), kingdom.GetZoneIndex(10, 10) });
			Assert.True(kingdom.IsInHomelandZone(5, 5, 0));
			Assert.True(kingdom.IsOutsideZone(5, 5, 1));
			Assert.False(kingdom.IsOutsideZone(100, 100, 1));
			// The temple comes first, then the citadels; any other section is an area of its own.
			Assert.Equal(8L, kingdom.GetAreaAt(9, 9).X);
			Assert.Equal((0L, 2L), (kingdom.GetAreaAt(0, 1).X, kingdom.GetAreaAt(0, 1).Width));
			Assert.Equal((12L, 3L, 1L), (kingdom.GetAreaAt(12, 3).X, kingdom.GetAreaAt(12, 3).Y, kingdom.GetAreaAt(12, 3).Width));
			// World positions put the continent at its grid place, 200 tiles a step.
			UnityEngine.Vector2 world = kingdom.ToWorldPosition(new UnityEngine.Vector2(5, 7));
			Assert.Equal((405f, 207f), (world.x, world.y));
			Assert.Equal((5f, 7f), (kingdom.ToLocalPosition(world).x, kingdom.ToLocalPosition(world).y));
			Assert.Equal((400L, 200L, 200L), (kingdom.BoundingBox.X, kingdom.BoundingBox.Y, kingdom.BoundingBox.Width));
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void J15_CellInfoComesFromTheSectionUnderTheTile()
	{
		Continent kingdom = Kingdom("k1");
		try
		{
			Install(kingdom);
			ContinentMap2 grid = Grid("k1");
			grid.sections[2][3] = Section("k1", 2, 3, 1);
			kingdom.MapGrid = grid;
			// Tile (25, 37) lies in section (2, 3) with sections 10 tiles wide.
			MapCellInfo info = kingdom.MapGrid.GetSectionAt(25, 37);
			Assert.Same(grid.sections[2][3], info);
			Assert.Equal(1, info.OwnerFaction);
			Assert.True(info.IsOwnedByFaction(1));
			// While another faction contests the section, nobody owns it.
			info.contestingFaction = 2;
			Assert.Equal(-1, info.OwnerFaction);
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void J16_NewBookmarkListKeepsTheOrderAndReadMarksStayOneWay()
	{
		var marks = new MarkCollection();
		marks.MarksArray = new[] { new MapBookmark { Id = "a" } };
		marks.MarksArray = new[] { new MapBookmark { Id = "b" }, new MapBookmark { Id = "a", Flags = 128 } };
		Assert.Equal(new[] { "b", "a" }, new[] { marks.marks[0].Id, marks.marks[1].Id });
		// "a" was unread before, but a read mark is never taken back.
		Assert.True(marks.marks[1].IsRead);
		Assert.False(marks.marks[0].IsRead);
	}

	// J16: the bookmarks panel, built off screen to the right, slides in to rest against that
	// edge and stays open.
	[Fact]
	public void BookmarksPanelSlidesInAndStaysOpen()
	{
		SignIn("k1-1");
		typeof(Player).GetField("marks", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(Player.Current, new MarkCollection());
		typeof(GameSettings2).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, RuntimeHelpers.GetUninitializedObject(typeof(GameSettings2)));
		var root = new UnityEngine.GameObject("UI Root");
		root.AddComponent<UIRoot>().manualHeight = 1280;
		typeof(GameViewHelper).GetField("_rootObject", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, root);
		var prefab = (UnityEngine.GameObject)UnityEngine.Resources.Load("Dialog/VIPMarkDialog");
		UISprite container = new UnityEngine.GameObject("Container").AddComponent<UISprite>();
		container.transform.parent = prefab.transform;
		var bottom = new UnityEngine.GameObject("Bottom");
		bottom.transform.parent = container.transform;
		new UnityEngine.GameObject("Label").AddComponent<UILabel>().transform.parent = bottom.transform;
		UIScrollView scroll = new UnityEngine.GameObject("ScrollView").AddComponent<UIScrollView>();
		scroll.transform.parent = container.transform;
		new UnityEngine.GameObject("Grid").transform.parent = scroll.transform;
		var top = new UnityEngine.GameObject("Top");
		top.transform.parent = prefab.transform;
		new UnityEngine.GameObject("Close").transform.parent = top.transform;
		new UnityEngine.GameObject("Button").transform.parent = bottom.transform;
		try
		{
			MarksDialog panel = MarksDialog.Show(Player.Current);
			UnityEngine.Vector2 screen = AppEnvironment.GetManualScreenSize();
			for (int i = 0; i < 5; i++)
			{
				UnityEngine.EngineLoop.Step(0.1f);
			}
			Assert.NotNull(panel.DialogObject);
			Assert.Equal(screen.x / 2f - container.width / 2, panel.DialogObject.transform.localPosition.x);
			panel.CloseDialog();
		}
		finally
		{
			typeof(GameViewHelper).GetField("_rootObject", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			typeof(GameSettings2).GetField("current", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
			UnityEngine.Object.DestroyImmediate(prefab, true);
			UnityEngine.Object.DestroyImmediate(root);
			Reset();
		}
	}

	[Fact]
	public void BookmarkLinkWithKingdomAndCoordinatesIsParsed()
	{
		Continent kingdom = Kingdom("k1");
		kingdom.KingdomId = 7;
		try
		{
			Install(kingdom);
			MapBookmark mark = MapBookmark.ParseEntry("7,15,20", null);
			Assert.NotNull(mark);
			Assert.Equal(("k1", 15, 20), (mark.ContinentCode, mark.PosX, mark.PosY));
		}
		finally
		{
			Reset();
		}
	}

	// Fires a gesture at the handlers registered with the listener, as its frame update does.
	private static void Fire(string handlers, params object[] args)
	{
		object listener = typeof(TouchGestureListener).GetProperty("Instance", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		foreach (object entry in (System.Collections.IEnumerable)typeof(TouchGestureListener).GetField(handlers, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(listener))
		{
			((Delegate)entry.GetType().GetField("Handler").GetValue(entry)).DynamicInvoke(args);
		}
	}

	[Fact]
	public void MapCameraDragMovesTheRootAndATapSelectsTheCellEveryTime()
	{
		Install(Kingdom("k1"));
		MapCell city = MapCell.Create(MapCell.MAP_CELL_TYPE_CITY, 5, 5, 1, "k1");
		city.LastUpdate = DateTime.UtcNow;
		ContinentManager.Instance.UpdateMapCell(city, MapCell.MAP_CELL_CHANGE_NEW);
		// As in the map scene, the camera stands above the view root and moves with it.
		var root = new UnityEngine.GameObject("MapRoot");
		var marks = new UnityEngine.GameObject("Marks");
		var eye = new UnityEngine.GameObject("MapCamera").AddComponent<UnityEngine.Camera>();
		eye.transform.SetParent(root.transform);
		eye.transform.position = new UnityEngine.Vector3(0f, 10f, 0f);
		eye.transform.rotation = UnityEngine.Quaternion.Euler(90f, 0f, 0f);
		MapCameraController map = null;
		try
		{
			map = new MapCameraController(root, eye, marks.transform) { GridPosition = new UnityEngine.Vector2(5.5f, 5.5f) };
			var centre = new UnityEngine.Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2, 0f);
			var aside = centre + new UnityEngine.Vector3(100f, 40f, 0f);
			// The root moves so that the ground point under the finger stays under it.
			UnityEngine.Vector2 ground = ScreenGeometry.ScreenToGridFloat(eye, centre);
			Fire("_rgDragHandler", TouchGesturePhase.Start, centre, centre);
			Fire("_rgDragHandler", TouchGesturePhase.Progress, centre, aside);
			UnityEngine.Vector2 moved = ScreenGeometry.ScreenToGridFloat(eye, aside);
			Assert.Equal((Math.Round(ground.x, 3), Math.Round(ground.y, 3)), (Math.Round(moved.x, 3), Math.Round(moved.y, 3)));
			Assert.Equal(ScreenGeometry.GridToWorld(map.GridPosition), root.transform.position);
			// A tap selects the known cell in ContinentManager, where MapController and MapActionDialog
			// read it, and a second tap on it raises the selection again to reopen the dialog.
			map.GridPosition = new UnityEngine.Vector2(5.5f, 5.5f);
			int raised = 0;
			map.PropertyChanged += (sender, e) => raised += e.PropertyName == "SelectedMapCell" ? 1 : 0;
			Fire("_rgTapHandler", centre);
			Fire("_rgTapHandler", centre);
			Assert.Same(city, ContinentManager.Instance.SelectedMapCell);
			Assert.Same(city, map.SelectedMapCell);
			Assert.Equal(2, raised);
		}
		finally
		{
			ResourceHelper.DestroyAndClear(ref map);
			ContinentManager.Release();
			UnityEngine.Object.DestroyImmediate(root);
			UnityEngine.Object.DestroyImmediate(marks);
			Reset();
		}
	}

	[Fact]
	public void MapZoomStartsAtTheDefaultAndStaysBetweenTheMapViewScales()
	{
		var root = new UnityEngine.GameObject("MapRoot");
		var marks = new UnityEngine.GameObject("Marks");
		var eye = new UnityEngine.GameObject("MapCamera").AddComponent<UnityEngine.Camera>();
		eye.orthographic = true;
		eye.transform.SetParent(root.transform);
		eye.transform.position = new UnityEngine.Vector3(0f, 10f, 0f);
		eye.transform.rotation = UnityEngine.Quaternion.Euler(90f, 0f, 0f);
		MapCameraController map = null;
		try
		{
			map = new MapCameraController(root, eye, marks.transform) { GridPosition = new UnityEngine.Vector2(50f, 50f) };
			Assert.Equal(GameSettings.MapViewDefaultZoom, eye.orthographicSize);
			long width = map.ViewRect.Width;
			// Spreading two fingers by more than the screen's width zooms in as far as the smallest scale.
			var centre = new UnityEngine.Vector3(UnityEngine.Screen.width / 2, UnityEngine.Screen.height / 2, 0f);
			Fire("_rgPinchHandler", TouchGesturePhase.Start, centre, centre, centre, centre);
			Fire("_rgPinchHandler", TouchGesturePhase.Progress, centre, centre, centre - new UnityEngine.Vector3(2f * UnityEngine.Screen.width, 0f, 0f), centre);
			Assert.Equal((0f, GameSettings.MapViewMinScale), (map.Zoom, eye.orthographicSize));
			Assert.True(map.ViewRect.Width < width);
		}
		finally
		{
			ResourceHelper.DestroyAndClear(ref map);
			UnityEngine.Object.DestroyImmediate(root);
			UnityEngine.Object.DestroyImmediate(marks);
		}
	}

	[Fact]
	public void SelectingATileWithNoKnownCellSelectsLandThere()
	{
		Continent kingdom = Kingdom("k1");
		Install(kingdom);
		try
		{
			ContinentManager.Instance.SelectMapCellAt(new UnityEngine.Vector2(7f, 8f));
			MapCell land = ContinentManager.Instance.SelectedMapCell;
			Assert.Equal((MapCell.MAP_CELL_TYPE_LAND, MapCell.CreateMapCellID("k1", 7, 8)), (land.Type, land.MapCellID));
			// The cell's own id leads back to its kingdom and its place on the map.
			Assert.Same(kingdom, land.Continent);
			Assert.Equal(new UnityEngine.Vector2(7f, 8f), land.MapLocation);
		}
		finally
		{
			ContinentManager.Release();
			Reset();
		}
	}

	[Fact]
	public void J17_MarchTimesRunFromDepartureToArrival()
	{
		Army army = March("m1", "p1", Army.ARMY_STATE_ATTACK, 90);
		Assert.Equal(120f, army.TotalTime, 1);
		Assert.Equal(30f, army.ElapsedTime, 1);
		Assert.Equal(90f, army.RemainingTime, 1);
		Assert.True(army.IsMarching);
		army.OperationReady = ServerClock.GetServerNow().AddSeconds(-1);
		Assert.Equal(0f, army.RemainingTime);
		Assert.False(army.IsMarching);
	}

	[Fact]
	public void J18_ArmiesAreSortedIntoMarchesReturnsAndInvaders()
	{
		try
		{
			SignIn("p1");
			var inbox = new ReportInbox();
			Army attack = March("a1", "p1", Army.ARMY_STATE_ATTACK, 60);
			var seen = new List<Army>();
			inbox.RegisterArmyListener(seen.Add);
			inbox.AddOrUpdateArmy(attack);
			inbox.AddOrUpdateArmy(March("a2", "p1", Army.ARMY_STATE_RETURN, 20));
			inbox.AddOrUpdateArmy(March("e1", "p9", Army.ARMY_STATE_ATTACK, 40, "p1"));
			inbox.AddOrUpdateArmy(March("e2", "p9", Army.ARMY_STATE_DISMISSED, 0, "p1"));
			inbox.RefreshArmyLists();
			Assert.Equal(3, inbox.Armies.Count);
			Assert.Equal(2, inbox.ActiveMarches.Count);
			Assert.Equal("a2", inbox.RecallingList[0].ArmyID);
			Assert.Equal("e1", Assert.Single(inbox.IncomingArmies).ArmyID);
			Assert.Equal(1, inbox.InvadingArmies.Count);
			Assert.True(inbox.InvadingArmies.TryGetValue("e1", out Army invader));
			Assert.Same(attack, inbox.ArmyToAttack);
			// A later copy of an army updates the one already listed.
			inbox.AddOrUpdateArmy(March("a1", "p1", Army.ARMY_STATE_RETURN, 10));
			inbox.RefreshArmyLists();
			Assert.Equal(Army.ARMY_STATE_RETURN, attack.State);
			Assert.Equal(2, inbox.RecallingList.Count);
			Assert.Null(inbox.ArmyToAttack);
			Assert.Equal(5, seen.Count);
			Assert.Same(attack, seen[4]);
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void J19_BattleRandomIsTheSameForTheSameTicks()
	{
		IUnitCollection first = GameEventQueue.Create(100, new NoUnits(), new NoUnits());
		IUnitCollection second = GameEventQueue.Create(100, new NoUnits(), new NoUnits());
		IUnitCollection other = GameEventQueue.Create(100, new NoUnits(), new NoUnits());
		var values = new int[3][];
		try
		{
			first.Start(new TimedEntry[0], 42, "1.1.1/1.7.7");
			second.Start(new TimedEntry[0], 42, "1.1.1/1.7.7");
			other.Start(new TimedEntry[0], 43, "1.1.1/1.7.7");
			IUnitCollection[] engines = { first, second, other };
			for (int i = 0; i < 3; i++)
			{
				values[i] = new int[5];
				for (int j = 0; j < 5; j++)
				{
					values[i][j] = engines[i].NextRandom();
				}
			}
			Assert.Equal("1.1.1/1.7.7", first.GetIntervalName());
		}
		finally
		{
			first.Stop();
			second.Stop();
			other.Stop();
		}
		Assert.Equal(values[0], values[1]);
		Assert.NotEqual(values[0], values[2]);
		// Units index arrays with these values, so none may be negative.
		Assert.All(values[0], v => Assert.True(v >= 0));
	}

	// A new start ends the run before it, whose end is reported once, before the start returns.
	[Fact]
	public void BattleStartedAgainEndsTheRunningBattleFirst()
	{
		IUnitCollection engine = GameEventQueue.Create(100, new NoUnits(), new NoUnits());
		int ended = 0;
		engine.SetEndHandler(() => Interlocked.Increment(ref ended));
		try
		{
			engine.Start(new TimedEntry[0], 1, "a");
			engine.Start(new TimedEntry[0], 2, "b");
			Assert.Equal(1, Volatile.Read(ref ended));
		}
		finally
		{
			engine.Stop();
		}
		Assert.Equal(2, ended);
	}

	[Fact]
	public void J20_ReportsAreFiledByCategoryAndReadingLowersTheUnreadCount()
	{
		var inbox = new ReportInbox();
		var attack = new MailMessage { Id = "r1", Kind = 1 };
		var spy = new MailMessage { Id = "r2", Kind = 3, Flags = 8 };
		inbox.Add(attack);
		inbox.Add(spy);
		Assert.Equal(new[] { 2, 1, 0, 1, 1 }, new[] { inbox.AllReports.Count, inbox.AttackReports.Count, inbox.DefenseReports.Count, inbox.SpyReports.Count, inbox.StarredReports.Count });
		Assert.Same(spy, inbox.AllReports[0]);
		inbox.AttackUnreadCount = 4;
		inbox.SpyUnreadCount = 1;
		Assert.Equal(5, inbox.ReportUnreadCount);
		inbox.MarkAsRead(attack);
		inbox.MarkAsRead(attack);
		Assert.Equal((1, 3), (attack.Flags, inbox.AttackUnreadCount));
		// Deleting a report takes it out of every list.
		inbox.RemoveReport(spy);
		Assert.Equal((1, 0, 0), (inbox.AllReports.Count, inbox.SpyReports.Count, inbox.StarredReports.Count));
	}

	[Fact]
	public void J21_ReplayCatchesUpFromTheContinuationPointToTheEnd()
	{
		var saved = new RankGroup
		{
			order = 7,
			label = "1.1.1/1.7.7",
			entries = new[] { new TimedEntry { Timestamp = 20000, Order = 5, Priority = 1 }, new TimedEntry { Timestamp = 25000, Order = 4, Priority = 2 } }
		};
		IUnitCollection engine = GameEventQueue.Create(100, new NoUnits(), new NoUnits());
		var ended = new ManualResetEventSlim();
		engine.SetEndHandler(ended.Set);
		long length;
		try
		{
			length = engine.ProcessBattleActions(saved.entries, saved.order, saved.label, 3);
			Assert.True(ended.Wait(20000));
		}
		finally
		{
			engine.Stop();
		}
		Assert.Equal(5000L, length);
		Assert.Equal(17000L, engine.GetStartTime());
		RankGroup played = ((GameEventQueue)engine).GetCombatState();
		Assert.Equal(new[] { 5, 4 }, Array.ConvertAll(played.entries, e => e.Order));
		Assert.Equal((7, "1.1.1/1.7.7"), (played.order, played.label));
	}

	[Fact]
	public void ReplayWithoutAnEndGetsOneFiveSecondsAfterTheLastCommand()
	{
		IUnitCollection engine = GameEventQueue.Create(100, new NoUnits(), new NoUnits());
		long length, empty;
		try
		{
			length = engine.ProcessBattleActions(new[] { new TimedEntry { Timestamp = 1000, Order = 5, Priority = 1 }, new TimedEntry { Timestamp = 3000, Order = 2, Slot = 9, Priority = 4 } }, 1, "v", 0);
			empty = engine.ProcessBattleActions(null, 1, "v", 0);
		}
		finally
		{
			engine.Stop();
		}
		Assert.Equal(7000L, length);
		Assert.Equal(5000L, empty);
	}

	// Units of one team, made by the engine's lookup; the first lets another thread join the team mid-task.
	private sealed class TeamUnits : IUnitLookup, ISlotIndexed
	{
		public IUnitCollection Engine;
		public readonly List<int> Updated = new List<int>();
		public IUnitState LookupUnit(int unitId, string key) { return new Unit { Id = unitId, Owner = this }; }
		public int GetSlot() { return 1; }
		public void SetSlot(int slot) { }
		public void SetSlotRange(long owner, int start, int end) { }

		public sealed class Unit : IUnitState
		{
			public int Id;
			public TeamUnits Owner;
			public int Hash { get { return Id; } }
			public int UnitID { get { return Id; } }
			public int UnitTag { get { return 1; } }
			public long UpdateTime { get { return long.MaxValue; } }
			public bool IsViewAware { get { return false; } }
			public int CompareTo(IUnitState other) { return UpdateTime.CompareTo(other.UpdateTime); }
			public void MarkUpdated(long time) { }
			public void SetUpdateTime(long time) { }
			public void ApplyDelta(long delta) { }
			public void RefreshTime(long time) { }
			public void BeginUpdate() { }
			public void EndUpdate() { }
			public bool TryUpdate(long time, string source)
			{
				Owner.Updated.Add(Id);
				if (Owner.Updated.Count == 1)
				{
					var join = new Thread(() => Owner.Engine.AddUnit(new Unit { Id = 99, Owner = Owner }));
					join.Start();
					join.Join(500);
				}
				return false;
			}
		}
	}

	// A unit that joins the team while a team-wide task runs does not cut the task short.
	[Fact]
	public void TeamTaskReachesEveryUnitWhileAnotherThreadAddsOne()
	{
		var team = new TeamUnits();
		team.Engine = GameEventQueue.Create(100, team, team);
		var ended = new ManualResetEventSlim();
		team.Engine.SetEndHandler(ended.Set);
		try
		{
			team.Engine.Start(new[] { new TimedEntry { Order = 1, Label = "a", Priority = 1 }, new TimedEntry { Order = 1, Label = "b", Priority = 2 }, new TimedEntry { Timestamp = 100, Order = 3, Slot = 1, Priority = 3 }, new TimedEntry { Timestamp = 200, Order = 4, Priority = 4 } }, 1, "t");
			Assert.True(ended.Wait(20000));
		}
		finally
		{
			team.Engine.Stop();
		}
		Assert.Equal(2, team.Updated.Count);
	}

	[Fact]
	public void J22_SpiesAreSpyMarchesOrDismissedArmiesWithAScout()
	{
		Assert.True(new Army { State = Army.ARMY_STATE_SPY }.IsSpy);
		Assert.True(new Army { State = Army.ARMY_STATE_DISMISSED, Troops = new[] { new Troop { Type = 3 }, new Troop { Type = 9 } } }.IsSpy);
		Assert.False(new Army { State = Army.ARMY_STATE_DISMISSED, Troops = new[] { new Troop { Type = 3 } } }.IsSpy);
		Assert.False(new Army { State = Army.ARMY_STATE_ATTACK }.IsSpy);
	}

	[Fact]
	public void J23_TeleportNeedsAReadyKingdomOrAWarOpenToThePlayer()
	{
		DateTime now = ServerClock.GetServerNow();
		Continent closed = Kingdom("k2");
		closed.Details = new ContinentDetails { jot = -1 };
		// A kingdom that is not ready takes only its own cities.
		Assert.True(closed.IsAvailableTo("k2"));
		Assert.False(closed.IsAvailableTo("k1"));
		closed.Details.jot = 0;
		Assert.True(closed.IsAvailableTo("k1"));
		// A realm at war is open to the kingdom linked to it, both ways, only inside the war window.
		Continent realm = Kingdom("r1", 2);
		realm.Details = new ContinentDetails { jot = 2, jpi = now.AddHours(-1), jpl = now.AddHours(1), jpo = new[] { "p7" } };
		Continent linked = Kingdom("k1");
		linked.Details = new ContinentDetails { jot = 0, jpf = "r1" };
		Assert.True(realm.IsInRealmWarWith(linked));
		Assert.True(linked.IsInRealmWarWith(realm));
		Assert.False(realm.IsInRealmWarWith(closed));
		Assert.True(realm.HasWarAlly("p7"));
		Assert.False(realm.HasWarAlly("p8"));
		realm.Details.jpl = now.AddMinutes(-1);
		Assert.False(linked.IsInRealmWarWith(realm));
	}

	// J14: a map update whose borders are for a kingdom with no grid loaded yet, or whose grid is
	// for a kingdom the map doesn't know, still applies the kingdom details it carries.
	[Fact]
	public void MapUpdateForAKingdomWithoutItsGridAppliesTheRest()
	{
		Continent kingdom = Kingdom("k1");
		var details = new ContinentDetails { jor = "k1" };
		IItemHandler update = new MapUpdateRequest();
		try
		{
			Install(kingdom);
			update.Handle(new MapCellResponse { Tooltip = "k1", Bounds = new Rectangle[4], Building = new ContinentMap2 { continentKey = "k9" }, Resources = details });
			update.Handle((ManagedSocket)null);
			for (int i = 0; i < 3; i++)
			{
				UnityEngine.EngineLoop.Step(0.1f);
			}
			Assert.Same(details, kingdom.Details);
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void J24_KingdomsAreFoundByIdAndByNumber()
	{
		Continent first = Kingdom("k1");
		Continent second = Kingdom("k2");
		second.KingdomId = 7;
		Continent arena = Kingdom("a1", 1);
		arena.IsEnabled = false;
		try
		{
			WorldMap map = Install(first, second, arena);
			Assert.Same(second, map.FindContinent("k2"));
			Assert.Null(map.FindContinent("k9"));
			// The default is the last enabled continent in list order.
			Assert.Same(second, map.Default);
			Assert.Same(second, map.GetContinentByFactionId(7));
			Assert.Equal((true, false, true), (first.IsKingdom, first.IsArena, arena.IsArena));
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void J25_GuildHomelandsWallsAndBorderFactionsOnTheGrid()
	{
		Continent kingdom = Kingdom("k1");
		try
		{
			Install(kingdom);
			ContinentMap2 grid = Grid("k1");
			grid.sections[1][1].homelandFlags = 1;
			grid.sections[1][2].homelandFlags = 1;
			kingdom.MapGrid = grid;
			// Borders are drawn where a claimed section meets one that is not, off the grid included.
			Assert.True(grid.IsGuildHomelandAt(1, 2));
			Assert.False(grid.IsGuildHomelandAt(2, 2));
			Assert.False(grid.IsGuildHomelandAt(-1, 1));
			Assert.False(grid.IsGuildHomelandAt(1, 4));
			// Manors are looked up by tile.
			Assert.True(grid.IsHomelandTile(15, 25));
			Assert.False(grid.IsHomelandTile(25, 25));
			Assert.Equal(new[] { 0, 1, 2, 3 }, new[] { grid.GetCornerFaction(0), grid.GetCornerFaction(1), grid.GetCornerFaction(2), grid.GetCornerFaction(3) });
			// Walls are the tiles inside a faction border.
			grid.FactionBorders = new[] { new Rectangle(0, 0, 30, 30), new Rectangle(170, 0, 30, 30) };
			Assert.False(grid.IsOutsideFactionBorders(10, 10));
			Assert.False(grid.IsOutsideFactionBorders(180, 5));
			Assert.True(grid.IsOutsideFactionBorders(100, 100));
		}
		finally
		{
			Reset();
		}
	}

	[Fact]
	public void StaticTerrainOfAMapTallerThanWideStaysInsideTheLayout()
	{
		// 128 rows of 64 columns: 4 x 2 blocks of 32; chunk (0, 2) of kingdom 0 takes block 2.
		var rows = new byte[128][];
		for (int i = 0; i < rows.Length; i++)
		{
			rows[i] = new byte[64];
		}
		var terrain = new TerrainMap { RowCount = 128, ColumnCount = 64, Cells = rows };
		var chunk = new MapSector { X = 0, Y = 2 };
		typeof(MapSector).GetField("_region", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(chunk, Kingdom("k1"));
		Assert.Empty(terrain.CreateMapCells(chunk));
	}
}
