/*
 * Persistent list of map bookmarks stored under one key; Load falls back to an empty collection,
 * and Save, Refresh and Reset write it back.
 */
using System.Collections.Generic;
using SH;
using Mineria.Data;

public sealed class MarkCollection : ObservableEntity
{
	[Singleton]
	public ObservableList<MapBookmark> marks = new ObservableList<MapBookmark>("Marks", true, true);

	[StringKey("A")]
	public MapBookmark[] MarksArray
	{
		get
		{
			return marks.ToArray();
		}
		set
		{
			// Read flags of the current marks are kept by Id so a reload does not turn seen
			// bookmarks unread; duplicate Ids in the current list make Add throw.
			Dictionary<string, bool> dictionary = new Dictionary<string, bool>();
			for (int i = 0; i < marks.Count; i++)
			{
				dictionary.Add(marks[i].Id, marks[i].IsRead);
			}
			marks.Clear();
			if (value != null)
			{
				for (int j = 0; j < value.Length; j++)
				{
					MapBookmark mark = value[j];
					// A mark not seen before keeps the flag it arrived with.
					mark.IsRead = (dictionary.ContainsKey(value[j].Id) ? dictionary[value[j].Id] : value[j].IsRead);
				}
				marks.AddRange(value);
			}
		}
	}

	public static MarkCollection Load()
	{
		MarkCollection collection = AppEnvironment.LoadPersistent<MarkCollection>("TagMarks");
		if (collection == null)
		{
			collection = new MarkCollection();
		}
		return collection;
	}

	public void Save()
	{
		AppEnvironment.SavePersistent(this, "TagMarks");
	}

	public void Refresh()
	{
		Save();
	}

	public static void Reset()
	{
		MarkCollection collection = new MarkCollection();
		collection.Save();
		ResourceHelper.DestroyAndClear(ref collection);
	}

	protected override void _DisposeInternal()
	{
		ResourceHelper.DestroyAndClear(ref marks);
		base._DisposeInternal();
	}
}
