using System.Collections.Generic;
using Mineria.Data;
using Xunit;

public class CoreTests
{
	class Cell : ObservableEntity
	{
		int _level;
		string _name;
		public int Level { get { return _level; } set { SetProperty(ref _level, value); } }
		public string Name { get { return _name; } set { _SetProperty(ref _name, value); } }
	}

	[Fact]
	public void ChangesInsideAnUpdateBatchComeOutAsOneChange()
	{
		var cell = new Cell();
		var names = new List<string>();
		cell.PropertyChanged += (sender, e) => names.Add(e.PropertyName);

		// Nested batches hold every change until the outermost EndUpdate, which raises one
		// change without a name (every property).
		cell.BeginUpdate();
		cell.BeginUpdate();
		cell.Level = 2;
		cell.Name = "north";
		cell.EndUpdate();
		Assert.Empty(names);
		cell.EndUpdate();
		Assert.Equal(new[] { "" }, names);
		Assert.Equal(2, cell.Level);

		// A batch without a change raises nothing; outside a batch each change carries the
		// property's own name.
		cell.BeginUpdate();
		cell.Level = 2;
		cell.EndUpdate();
		cell.Level = 3;
		Assert.Equal(new[] { "", "Level" }, names);
	}
}
