using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;

/// <summary>
/// TechNodeView component
/// </summary>
public sealed class TechNodeView : UIControl
{
	//
	// PRIVATE FIELDS.
	//

	private int type;
	private bool isLocked;
	private BuildingSlot item;

	/// <summary>
	/// Type 0 is a tech node; -1 to -4 are connectors (up, down, left, right) that only gray.
	/// </summary>
	public TechNodeView(UnityEngine.GameObject parent, int type)
		: base(type == 0 ? "TechNodeView" : "TechNodeConnector", parent)
	{
		this.type = type;
	}

	//
	// PUBLIC METHODS.
	//

	/// <summary>
	/// Gets the node type.
	/// </summary>
	public int GetSuspendCount() { return type; }

	/// <summary>
	/// Gets whether this node is currently grayed out.
	/// </summary>
	public bool IsGrayed() { return isLocked; }

	/// <summary>
	/// Sets whether this node is grayed out.
	/// </summary>
	public void SetGrayed(bool isLocked)
	{
		this.isLocked = isLocked;
		UIObject.Grayscale(this.isLocked);
	}

	/// <summary>
	/// Gets the node.
	/// </summary>
	public BuildingSlot GetNode() { return item; }

	/// <summary>
	/// Sets the node.
	/// </summary>
	public void SetNode(BuildingSlot item)
	{
		// Only type 0 nodes take an item; for any other type the call does nothing and the
		// previous item stays attached.
		if (type == 0)
		{
			// Detach from the old item first so a replaced or disposed node stops receiving its
			// change events.
			if (this.item != null)
			{
				this.item.PropertyChanged -= OnLabItemChanged;
			}
			this.item = item;
			if (this.item != null)
			{
				this.item.PropertyChanged += OnLabItemChanged;
			}
			RefreshView();
		}
	}

	//
	// BASE OVERRIDES.
	//

	/// <summary>
	/// Disposes the control.
	/// </summary>
	protected override void _DisposeInternal()
	{
		// Clearing the node unsubscribes from the item's PropertyChanged, so the item no longer
		// refers back to this disposed control.
		SetNode(null);

		base._DisposeInternal();
	}

	//
	// HELPER METHODS.
	//

	/// <summary>
	/// Refreshes the displayed information.
	/// </summary>
	public void RefreshView()
	{
		if (item == null || type != 0)
		{
			return;
		}

		UIObject.GetComponent<UIPrefabLoader>().Prefab = item.Info.Icon;
		UIObject.GetChild<UILabel>("ItemNameLabel").text = item.Info.Name;
		UIObject.GetChild<UILabel>("LevelLabel").text = string.Format("{0}/{1}", item.Level, item.MaxLevel);
		// Anchors are reset after the name and level text change so the layout follows the new
		// label sizes.
		WidgetLayoutHelper.ResetAnchors(UIObject);
		if (item.IsResearching)
		{
			UIObject.GetChild("LevelLabel").SetActive(false);
			UIObject.GetChild("UpgradeButton").SetActive(false);
			UIObject.GetChild("ResearchProgressBar").SetActive(true);
			UpdateResearchProgressBar();
		}
		else
		{
			UIObject.GetChild("LevelLabel").SetActive(true);
			UIObject.GetChild("UpgradeButton").SetActive(true);
			UIObject.GetChild("ResearchProgressBar").SetActive(false);
		}
		// Grayscale tracks only whether the next level is locked, independent of the researching
		// and secret states below.
		SetGrayed(item.IsNextLevelLocked);
		// Secret items hide name, underline, level and upgrade button regardless of research
		// state; the earlier block may be overridden here.
		if(item.Info.IsSecret)
		{
			UIObject.GetChild("ItemNameLabel").SetActive(false);
			UIObject.GetChild("UnderLine").SetActive(false);
			UIObject.GetChild("LevelLabel").SetActive(false);
			UIObject.GetChild("UpgradeButton").SetActive(false);
		}
		else
		{
			UIObject.GetChild("ItemNameLabel").SetActive(true);
			UIObject.GetChild("UnderLine").SetActive(true);
			// Level and upgrade stay hidden while researching, matching the earlier branch, so the
			// progress bar is not covered.
			if(!item.IsResearching)
			{
				UIObject.GetChild("LevelLabel").SetActive(true);
				UIObject.GetChild("UpgradeButton").SetActive(true);
			}
		}
	}

	/// <summary>
	/// Updates the research progress bar.
	/// </summary>
	private void UpdateResearchProgressBar()
	{
		// Also called directly on ResearchProgress changes, so it repeats the guards instead of
		// relying on RefreshView's checks.
		if (item == null || type != 0 || !item.IsResearching)
		{
			return;
		}
		
		var slider = UIObject.GetChild<UISlider>("ResearchProgressBar");
		slider.value = item.ResearchProgress;

		UIObject.GetChild<UILabel>("ResearchProgressBar", "TimeLabel").text = TextHelper.FormatDuration(item.ResearchTime);
	}


	//
	// EVENT HANDLERS.
	//

	/// <summary>
	/// Local item field change.
	/// </summary>
	private void OnLabItemChanged(object sender, PropertyChangedEventArgs e)
	{
		var props = new PropertyNameCollection(e);
		// Level or research state changes can toggle several children, so a full refresh is
		// needed; progress ticks only touch the bar.
		if (props.Contains("Level", "IsResearching"))
		{
			RefreshView();
		}	

		if(props.Contains("ResearchProgress"))
		{
			UpdateResearchProgressBar();
		}
	}
}
