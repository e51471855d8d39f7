using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mineria.Data;
using Xunit;

public class MineriaDataTests
{
	class Probe : ObservableEntity, IAssignable
	{
		public int Runs;
		int _v;
		public int V { get { return _v; } set { _SetProperty("V", ref _v, value); } }
		public void Assign(object other) { V = ((Probe)other).V; }
		protected override void _DisposeInternal() { Runs++; }
	}

	class Node : IHeapIndex, IComparable<Node>
	{
		public int Key;
		public int HeapIndex { get; set; }
		public int CompareTo(Node other) { return Key.CompareTo(other.Key); }
	}

	static Fix64 F(double v) { return (Fix64)v; }

	[Fact]
	public void ListRaisesEachChangeWithItsItems()
	{
		var list = new ObservableList<string>("Names", true, true);
		var seen = new List<CollectionChangedEventArgs>();
		var names = new List<string>();
		list.CollectionChanged += (s, e) => seen.Add(e);
		list.PropertyChanged += (s, e) => names.Add(e.PropertyName);
		list.AddRange(new[] { "a", "b", "c" });
		list[1] = "x";
		list.Remove("a");
		list.Clear();
		Assert.Equal(new[] { NotifyCollectionChangedAction.Add, NotifyCollectionChangedAction.Replace, NotifyCollectionChangedAction.Remove, NotifyCollectionChangedAction.Remove }, seen.ConvertAll(e => e.Action));
		Assert.Equal(new List<string> { "a", "b", "c" }, seen[0].NewItems as List<string>);
		Assert.Equal(new List<string> { "b" }, seen[1].OldItems as List<string>);
		Assert.Equal(new List<string> { "x", "c" }, seen[3].OldItems as List<string>);
		Assert.Equal(new[] { "Names", "Names", "Names", "Names" }, names);
		list.Clear();
		Assert.Equal(4, seen.Count);
	}

	[Fact]
	public void ListPassesOnItemChangesWhileItHoldsTheItem()
	{
		var item = new Probe();
		var quiet = new ObservableList<Probe>("Quiet", false, true);
		var names = new List<string>();
		quiet.PropertyChanged += (s, e) => names.Add(e.PropertyName);
		quiet.Add(item);
		item.V = 1;
		item.V = 1;
		quiet.RemoveAt(0);
		item.V = 2;
		Assert.Equal(new[] { "V" }, names);
	}

	[Fact]
	public void DisposeRunsOnceAndDropsEventHandlers()
	{
		var probe = new Probe();
		probe.Dispose();
		probe.Dispose();
		Assert.True(probe.IsDisposed);
		Assert.Equal(1, probe.Runs);

		var ev = new DisposableEvent();
		int sum = 0;
		Action<int> add = n => sum += n;
		ev.Register(add);
		ev.Invoke(2);
		ev.Dispose();
		ev.Invoke(5);
		Assert.Equal(2, sum);
	}

	[Fact]
	public void CloneOfEntityHasNoListeners()
	{
		var probe = new Probe();
		int calls = 0;
		probe.PropertyChanged += (s, e) => calls++;
		var copy = (Probe)probe.Clone();
		copy.V = 3;
		Assert.Equal(0, calls);
		Assert.Equal(0, probe.V);
	}

	[Fact]
	public void DictionaryAssignsIntoStoredItemsAndDropsMissingKeys()
	{
		var dict = new ObservableDictionary<string, Probe>(true, true);
		var seen = new List<CollectionChangedEventArgs>();
		dict.CollectionChanged += (s, e) => seen.Add(e);
		var a = new Probe();
		dict["a"] = a;
		dict["b"] = new Probe();
		dict.Assign(new Dictionary<string, Probe> { { "a", new Probe { V = 7 } } });
		Probe stored;
		Assert.True(dict.TryGetValue("a", out stored));
		Assert.Same(a, stored);
		Assert.Equal(7, a.V);
		Assert.Equal(1, dict.Count);
		Assert.Equal(NotifyCollectionChangedAction.Remove, seen[2].Action);
		Assert.Equal(3, seen.Count);
	}

	[Fact]
	public void PropertyNamesMatchAnyAndAnEmptyNameMatchesAll()
	{
		var names = new PropertyNameCollection(new PropertyChangedEventArgs("Level"));
		Assert.False(names.Contains("Name"));
		names.Merge(new PropertyNameCollection(new PropertyChangedEventArgs("Name")));
		Assert.True(names.Contains("Health", "Name"));
		Assert.True(new PropertyNameCollection(new PropertyChangedEventArgs(null)).Contains("Any"));
	}

	[Fact]
	public void HeapGivesItemsInOrderAndFollowsUpdates()
	{
		var heap = new BinaryHeap<Node>();
		var nodes = new List<Node>();
		foreach (int key in new[] { 5, 1, 9, 3, 7 })
		{
			nodes.Add(new Node { Key = key });
			heap.Insert(nodes[nodes.Count - 1]);
		}
		nodes[2].Key = 0;
		heap.Update(nodes[2]);
		Assert.Same(nodes[2], heap.Root);
		var keys = new List<int>();
		while (heap.Count > 0)
		{
			Node n = heap.Delete();
			Assert.Equal(-1, n.HeapIndex);
			keys.Add(n.Key);
		}
		Assert.Equal(new[] { 0, 1, 3, 5, 7 }, keys);
	}

	[Fact]
	public void CircularBufferKeepsTheLastValuesInOrder()
	{
		var buffer = new CircularBuffer<int>(3);
		for (int i = 1; i <= 5; i++)
		{
			buffer.Push(i);
		}
		Assert.Equal(3, buffer.Length);
		Assert.Equal(3, buffer.First);
		Assert.Equal(5, buffer.Last);
		Assert.Equal(new[] { 3, 4, 5 }, new[] { buffer[buffer.FirstIndex], buffer[buffer.FirstIndex + 1], buffer[buffer.FirstIndex + 2] });
		buffer.Clear();
		buffer.Push(8);
		Assert.Equal(8, buffer.First);
		Assert.Equal(8, buffer.Last);
	}

	[Fact]
	public void Fix64ArithmeticAndRounding()
	{
		Assert.Equal(F(3.75), F(1.5) * F(2.5));
		Assert.Equal(F(0.5), (Fix64)1 / (Fix64)2);
		Assert.Equal(F(-1), F(0.25) - F(1.25));
		Assert.Equal(0.1f, (float)(Fix64)0.1f, 6);
		Assert.Equal(Fix64.MaxValue, Fix64.MaxValue + Fix64.One);
		Assert.Equal(-2, (int)F(-1.5));
		Assert.Equal(1L, (long)F(1.99));
		Assert.Equal((Fix64)2, Fix64.Ceiling(F(1.01)));
		Assert.Equal((Fix64)(-1), Fix64.Ceiling(F(-1.5)));
		Assert.Equal((Fix64)5, Fix64.Sqrt((Fix64)25));
		Assert.Equal(1.41421356, (double)Fix64.Sqrt((Fix64)2), 8);
		Assert.Equal(F(2.5), Fix64.Lerp((Fix64)2, (Fix64)4, F(0.25)));
		Assert.True(Fix64.InRange((Fix64)3, (Fix64)4, (Fix64)3));
		Assert.False(Fix64.InRange(F(4.5), (Fix64)4, (Fix64)3));
		Assert.Equal((Fix64)5, Fix64Point.Distance(new Fix64Point(0, 0), new Fix64Point(3, 4)));
	}
}
