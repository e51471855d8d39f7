using System.Collections.Generic;
using System.ComponentModel;
using Mineria.Data;
using Xunit;

/// <summary>
/// Battle job J19 on the battle field (BattleField): the deploy zone and paths.
/// Units themselves need hidden strings (their property names), so none is put on the field.
/// </summary>
public class BattleEngineTests
{
	private sealed class Tiles : ITileProvider
	{
		internal UnitData Data = new UnitData();

		public UnitData GetTile(int x, int y)
		{
			return Data;
		}
	}

	private sealed class Army : IPlayerResources
	{
		public event PropertyChangedEventHandler PropertyChanged { add { } remove { } }
		public long ResourceLoad { get { return 0L; } }
		public long GoldLoad { get { return 0L; } }
		public long Crystal { get; set; }
		public long Mithril { get; set; }
		public long Gold { get; set; }
		public float Honor { get; set; }
	}

	private sealed class Listener : IMovementListener
	{
		internal List<List<Fix64Point>> Paths = new List<List<Fix64Point>>();

		public void NotifyPath(object sender, long time, List<Fix64Point> path)
		{
			Paths.Add(path);
		}
	}

	// A 40 x 40 field: the grids are 52 wide, unit cells run from -26 to 25.
	private static BattleEngine Field(Tiles attacker, Tiles defender)
	{
		return new BattleEngine(40, 40, 20, new Army(), new Formation { Units = new ServerConfigRecord[0] }, attacker, new FormationTable(), defender, new FormationTable(), 100, 2, 0.5f, new[] { 50, 30 }, 3);
	}

	[Fact]
	public void TroopsDeployOnlyInsideTheBandAndTheDefenseRing()
	{
		BattleEngine battle = Field(new Tiles(), new Tiles());
		Assert.True(battle.IsDeployable(0, 0));
		Assert.True(battle.IsDeployable(-16, 0));
		Assert.False(battle.IsDeployable(-17, 0));
		Assert.False(battle.IsDeployable(-26, 0));
		Assert.False(battle.IsDeployable(0, 16));
		// The walking grid keeps only the outer band.
		Assert.True(battle.DefenderGrid.IsWalkable(-17 + battle.ViewOffsetX, battle.ViewOffsetY));
		Assert.False(battle.DefenderGrid.IsWalkable(-21 + battle.ViewOffsetX, battle.ViewOffsetY));
	}

	[Fact]
	public void PathReachesTheListenerOnceOnItsNextStep()
	{
		BattleEngine battle = Field(new Tiles(), new Tiles());
		Listener listener = new Listener();
		object request = battle.StartBattle(-10, -5, 10, 5, 1, 1, 0, listener);
		Assert.True(battle.IsPathStarted(request));
		Assert.Empty(listener.Paths);
		Assert.True(battle.StepPath(request));
		Assert.False(battle.StepPath(request));
		List<Fix64Point> path = Assert.Single(listener.Paths);
		Assert.Equal(new Fix64Point(-10, -5), path[0]);
		Assert.Equal(new Fix64Point(10, 5), path[path.Count - 1]);
	}

	[Fact]
	public void FlyingUnitsGoStraightAndCancelledPathsNeverArrive()
	{
		BattleEngine battle = Field(new Tiles(), new Tiles());
		Listener listener = new Listener();
		object flight = battle.StartBattle(-10, -5, 30, 5, 1, 1, 1, listener);
		battle.CancelPath(flight);
		Assert.False(battle.StepPath(flight));
		Assert.Empty(listener.Paths);
		// Walking into the outer band finds no path, so the unit stays idle.
		Assert.False(battle.IsPathStarted(battle.StartBattle(0, 0, 25, 0, 1, 1, 0, listener)));
	}
}
