/*
 * Data record whose fields are tagged with letter string keys, plus read-only properties derived
 * from those fields. Icon and IconUI pass their name, folder and set fields to
 * GameVersion.SelectByVersion. Name localizes nameKey. BonusDescription builds one colored text
 * line per recognised bonus. Find looks up a record by key through DataCatalog.Current.FindTitle.
 */
using SH.Model;

public sealed class ItemInfo2
{
	[StringKey("A")]
	public string key;
	[StringKey("B")]
	public string nameKey;
	[StringKey("C")]
	public string iconName;
	[StringKey("D")]
	public string iconUIName;
	[StringKey("E")]
	public int tier;
	[StringKey("F")]
	public LabelledPairRecord[] bonuses;
	[StringKey("G")]
	public int amount;
	[StringKey("H")]
	public int rarity;
	[StringKey("I")]
	public string iconFolder;
	[StringKey("J")]
	public string iconUIFolder;
	[StringKey("K")]
	public string iconSet;
	[StringKey("L")]
	public LordInfo lordInfo;
	
	public ItemInfo2()
	{
	}
	
	[Singleton]
	public string Icon
	{
		get
		{
			return GameVersion.SelectByVersion(this.iconName, this.iconFolder, this.iconSet);
		}
	}
	
	[Singleton]
	public string IconUI
	{
		get
		{
			return GameVersion.SelectByVersion(this.iconUIName, this.iconUIFolder, this.iconSet);
		}
	}
	
	[Singleton]
	public string Name
	{
		get
		{
			return Localization.Get(this.nameKey);
		}
	}
	
	[Singleton]
	public string BonusDescription
	{
		get
		{
			string text = string.Empty;
			if (this.bonuses != null && this.bonuses.Length > 0)
			{
				for (int i = 0; i < this.bonuses.Length; i++)
				{
					// Each pair's LeftValue selects a CityBonus and its RightValue is the amount;
					// ids that GetBonus does not resolve are skipped without output.
					CityBonus bonus = CityBonus.GetBonus(this.bonuses[i].LeftValue);
					if (bonus != null)
					{
						// For example, if GetValueText returns "10" and the bonus name is "Gold",
						// this line adds "[01FF01]+10%[-] Gold" and a newline; the bracketed codes
						// color the value part only.
						text += string.Format("[01FF01]+{0}%[-] {1}\n", bonus.GetValueText(this.bonuses[i].RightValue), bonus.Name);
					}
				}
			}
			// An empty string comes back when bonuses is null, empty, or contains no resolvable
			// ids.
			return text;
		}
	}
	
	public static ItemInfo2 Find(string a)
	{
		return DataCatalog.Current.FindTitle(a);
	}
}
