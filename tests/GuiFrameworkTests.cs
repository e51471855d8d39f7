using System;
using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class GuiFrameworkTests
{
	sealed class Row : IVirtualizedListItem, IDisposable
	{
		public UIWidget Item { get; set; }
		public object Data { get; set; }
		public int Index { get; set; }
		public int Total { get; set; }
		public bool Disposed;
		public void Dispose() { Disposed = true; }
	}

	sealed class RowFactory : IVirtualizedItemFactory
	{
		public List<Row> Made = new List<Row>();
		public IVirtualizedListItem Create(GameObject parent)
		{
			var go = new GameObject("row");
			go.transform.parent = parent.transform;
			var row = new Row { Item = go.AddComponent<UIWidget>() };
			Made.Add(row);
			return row;
		}
	}

	sealed class ProbeDialog : UIDialog
	{
		public int Arg;
		void _InitializeDialog(int arg) { Arg = arg; }
	}

	[Fact]
	public void ListBindsTheRowsInViewAndRecyclesTheRest()
	{
		var go = new GameObject("list");
		int rate = Application.targetFrameRate;
		try
		{
			var view = go.AddComponent<VirtualizedListView>();
			view.Panel = go.AddComponent<UIPanel>();
			view.Panel.baseClipRegion = new Vector4(0, 0, 400, 600);
			view.ScrollView = go.AddComponent<UIScrollView>();
			view.ScrollView.movement = UIScrollView.Movement.Vertical;
			var container = new GameObject("content");
			container.transform.parent = go.transform;
			view.Container = container.AddComponent<UIWidget>();
			view.ItemHeight = 100;
			var factory = new RowFactory();
			view.Factory = factory;
			var data = new ObservableList<object>();
			for (int i = 0; i < 20; i++)
			{
				data.Add("item" + i);
			}
			view.Data = data;
			EngineLoop.Step(0.1f);

			// A 600 high view at rest shows rows 0 to 3 (the last one rounded up) and the content
			// is 20 rows high.
			Assert.Equal(4, factory.Made.Count);
			Assert.Equal(new object[] { "item0", "item1", "item2", "item3" }, factory.Made.ConvertAll(r => r.Data).ToArray());
			Assert.Equal(2000, view.Container.height);
			Assert.Equal(-250f, factory.Made[2].Item.transform.localPosition.y);
			Assert.Equal(3, view.EndIndex);

			// Scrolled by 500: rows 2 to 8 are in view; rows 0 and 1 are reused for new rows and
			// only the missing ones are made.
			view.Panel.clipOffset = new Vector2(0, -500);
			EngineLoop.Step(0.1f);
			var bound = new SortedSet<int>();
			foreach (var row in factory.Made)
			{
				Assert.False(row.Disposed);
				Assert.Equal("item" + row.Index, row.Data);
				Assert.Equal(20, row.Total);
				bound.Add(row.Index);
			}
			Assert.Equal(new[] { 2, 3, 4, 5, 6, 7, 8 }, bound);
			Assert.Equal(7, factory.Made.Count);

			// Back at the top, the rows not needed any more are disposed.
			view.Panel.clipOffset = Vector2.zero;
			EngineLoop.Step(0.1f);
			Assert.Equal(3, factory.Made.FindAll(r => r.Disposed).Count);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(go);
			Application.targetFrameRate = rate;
		}
	}

	[Fact]
	public void DialogsStackInFrontAndCloseFromTheFront()
	{
		var root = new GameObject("root");
		try
		{
			var closed = new List<UIDialog>();
			var back = UIDialog.CreateDialog<ProbeDialog>(root, "Test/Probe", 7);
			var front = UIDialog.CreateDialog<ProbeDialog>(root, "Test/Probe", 8);
			back.OnDialogClosed += closed.Add;
			front.OnDialogClosed += closed.Add;

			// Each dialog is initialized with its arguments, sits 2 in front of the last one and
			// owns a band of ten panel depths.
			Assert.Equal(7, back.Arg);
			Assert.Equal(8, front.Arg);
			Assert.Equal(back.DialogObject.transform.localPosition.z - 2, front.DialogObject.transform.localPosition.z);
			Assert.Equal(back.DialogObject.GetComponent<UIPanel>().depth + 20, front.DialogObject.GetComponent<UIPanel>().depth);

			// Back closes the front dialog only; closing tells the listeners once.
			Assert.True(UIDialog.HandleBackButton());
			Assert.True(front.IsDisposed);
			Assert.Null(front.DialogObject);
			Assert.False(back.IsDisposed);
			Assert.Equal(new UIDialog[] { front }, closed);

			back.CloseDialog();
			Assert.True(back.IsDisposed);
			Assert.Equal(new UIDialog[] { front, back }, closed);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(root);
		}
	}

	[Fact]
	public void LoadingBarKeepsItsFillWhenTheTargetMovesOn()
	{
		var go = new GameObject("bar");
		try
		{
			go.AddComponent<UIWidget>().width = 100;
			var clip = new GameObject("clip");
			clip.transform.parent = go.transform;
			var panel = clip.AddComponent<UIPanel>();
			var bar = go.AddComponent<SH.GUI.Control.LoadingBar>();
			bar.Speed = 1f;
			bar.Progress = 0f;
			bar.Target = 0.5f;
			EngineLoop.Step(0.25f);
			EngineLoop.Step(0.25f);
			float shown = panel.baseClipRegion.z;
			Assert.True(shown > 1f);

			// A new target goes on from where the bar is, not from the old start value.
			bar.Target = 1f;
			Assert.Equal(shown, panel.baseClipRegion.z);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(go);
		}
	}

	[Fact]
	public void DurationsPickTheTextOfTheirLargestUnit()
	{
		// The stand-in has no dictionary, so each text is its key.
		Assert.Equal("time_d_h_combined", TextHelper.FormatDurationAs(new TimeSpan(1, 2, 0, 0), TextHelper.DurationFormat.Completed));
		Assert.Equal("time_d_single", TextHelper.FormatDurationAs(new TimeSpan(1, 0, 30, 0), TextHelper.DurationFormat.Completed));
		Assert.Equal("time_m_d_combined", TextHelper.FormatDurationAs(TimeSpan.FromDays(45), TextHelper.DurationFormat.Completed));
		Assert.Equal("time_y_m_combined", TextHelper.FormatDurationAs(TimeSpan.FromDays(400), TextHelper.DurationFormat.Completed));
		// Over a year with fewer than 30 spare days drops to the year alone.
		Assert.Equal("time_y_single", TextHelper.FormatDurationAs(TimeSpan.FromDays(380), TextHelper.DurationFormat.Completed));
		Assert.Equal("time_h_single_short", TextHelper.FormatDurationAs(new TimeSpan(3, 10, 0), TextHelper.DurationFormat.CompletedShort));
		Assert.Equal("time_s_single_full", TextHelper.FormatSecondsAs(45, TextHelper.DurationFormat.CompletedSingleFull));
		// A format without texts of its own gives the plain time span.
		Assert.Equal("00:00:45", TextHelper.FormatSecondsAs(45, TextHelper.DurationFormat.Long));
	}

	[Fact]
	public void PooledObjectKeepsItsPrefabPlaceUnderItsParent()
	{
		GameObject prefab = (GameObject)Resources.Load("Test/PooledShot");
		prefab.transform.localPosition = new Vector3(5f, 0f, 0f);
		var parent = new GameObject("parent");
		parent.transform.localPosition = new Vector3(100f, 0f, 0f);
		parent.transform.localScale = new Vector3(2f, 2f, 2f);
		var pool = new GameObjectPool(4);
		try
		{
			GameObject shot = pool.Get("Test/PooledShot", parent.transform);

			// Under its new parent the object sits where the prefab puts it, at the prefab's size.
			Assert.Same(parent.transform, shot.transform.parent);
			Assert.Equal(new Vector3(5f, 0f, 0f), shot.transform.localPosition);
			Assert.Equal(Vector3.one, shot.transform.localScale);
		}
		finally
		{
			pool.Dispose();
			UnityEngine.Object.DestroyImmediate(prefab, true);
			UnityEngine.Object.DestroyImmediate(parent);
		}
	}

	[Fact]
	public void TileAssignedAfterTheFirstUpdateIsDrawn()
	{
		var parent = new GameObject("map");
		var material = new Material((Shader)null) { mainTexture = new Texture2D(64, 64) };
		var map = new TileMap(parent.transform, material, 4, 4, 2, 1, 128f, 128f);
		try
		{
			map.Tiles[0, 0] = new Tile();
			map.UpdateTileMap();
			// The second cell gets its tile only later, as the guild overlay's cells do.
			map.Tiles[1, 0] = new Tile();
			map.UpdateTileMap();

			int[] triangles = map.TileObject.GetComponent<MeshFilter>().mesh.triangles;
			Assert.Equal(new[] { 0, 2, 1, 2, 3, 1, 4, 6, 5, 6, 7, 5 }, triangles);
		}
		finally
		{
			map.Dispose();
			UnityEngine.Object.DestroyImmediate(parent);
		}
	}
}
