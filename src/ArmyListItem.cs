/*
 * Shows one army row in a virtualized list. Setting Data stores the army and redraws the row from
 * its lord, and clicking the row passes the row itself to the ArmyHandler given at construction.
 * Index and Total are only stored here for the list to read back.
 */
using UnityEngine;
using Mineria.GUI;
using SH.Model;

public sealed class ArmyListItem : UIControl, IVirtualizedListItem
{
	#region Fields
	UIWidget _item;
	Army mArmyEntry;
	int mIndex;
	int mTotal;
	#endregion

	// The prefab's name is not in the sources; it is named after the class.
	public ArmyListItem(GameObject parent, ArmyHandler handler) : base("ArmyListItem", parent)
	{
		// The handler receives this row, so it can read the army back through GetArmy or Data.
		UIObject.GetEventListener().onClick = go => handler(this);
	}

	#region Properties
	/// <summary>
	/// The widget lookup runs once, on first access, and later reads reuse the cached component.
	/// </summary>
	public UIWidget Item
	{
		get
		{
			if (_item == null)
			{
				_item = UIObject.GetComponent<UIWidget>();
			}
			return _item;
		}
	} //Item
	#endregion
	
	#region Interaction Events
	public object Data {
		get {
			return mArmyEntry;
		}
		set {
			// The "as" cast turns any value that is not an Army into null, and ResetUI then shows
			// a cleared row.
			mArmyEntry = value as Army;
			ResetUI();
		}
	}
	
	public int Index {
		get {
			return mIndex;
		}
		set {
			mIndex = value;
		}
	}
	
	public int Total {
		get {
			return mTotal;
		}
		set {
			mTotal = value;
		}
	}

    public Army GetArmy()
    {
        return mArmyEntry;
    }

    /// <summary>
    /// The portrait, name and rank are cleared first so a reused row never keeps the previous
    /// army's values when the new one has no lord.
    /// </summary>
    void ResetUI()
    {
        UIObject.GetComponent<UIPrefabLoader>().Prefab = null;

        UIObject.GetChild<UILabel>("LeaderName").text = string.Empty;
        UIObject.GetChild<UISprite>("RankSprite").spriteName = null;
		
        // The level label and portrait are filled only when both the army and its lord exist.
        if (mArmyEntry != null && mArmyEntry.Lord != null)
		{
            UIObject.GetChild("LeaderLevel").SetActive(true);
            if (Player.Current.IsSameGuildAsLord(mArmyEntry.Lord))
			{
                // Members of the same guild see the exact TotalUnitCount after "Lv.", followed by
                // an NGUI colour tag. Everyone else gets the value through FormatSpyAmount.
                UIObject.GetChild<UILabel>("LeaderLevel").text = string.Format("Lv.{0} [EEEEEE]>", mArmyEntry.TotalUnitCount);        
            }
            else
            {
                UIObject.GetChild<UILabel>("LeaderLevel").text = Player.Current.FormatSpyAmount(mArmyEntry.TotalUnitCount);        
            }

            UIObject.GetComponent<UIPrefabLoader>().Prefab = mArmyEntry.Lord.PortraitPrefab;
            // The lord's name is cut with LimitLengthTo(10).
            UIObject.GetChild<UILabel>("LeaderName").text = mArmyEntry.Lord.Name.LimitLengthTo(10);

            if (mArmyEntry.Lord.GuildInfo != null)
            {
                UIObject.GetChild<UISprite>("RankSprite").spriteName = mArmyEntry.Lord.GuildInfo.GuildRankIcon;
           
            }
            else
            {
                UIObject.GetChild<UISprite>("RankSprite").spriteName = null;
            }
        }
        else
		{
            // With no army or no lord, only the level label is hidden. Name, rank and portrait
            // stay as cleared above.
            UIObject.GetChild("LeaderLevel").SetActive(false);
        }
    }
    #endregion

    public delegate void ArmyHandler(ArmyListItem item);
}
