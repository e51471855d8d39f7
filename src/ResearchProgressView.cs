/*
 * Shows research progress on a "DevelopmentStatusBadge" prefab for one BuildingSlot. SetResearch
 * moves the PropertyChanged subscription from the old slot to the new one and refreshes. Each
 * property change refreshes again. Refresh shows the slider and formatted time only while the slot
 * is researching, and hides the progress child otherwise. Disposal binds null so the slot no
 * longer calls back into this view.
 */
using System.ComponentModel;
using UnityEngine;

public sealed class ResearchProgressView : PrefabLabelControl
{
    private BuildingSlot research;

    public ResearchProgressView(GameObject UIObject) : base("DevelopmentStatusBadge", UIObject)
    {
    }

    public BuildingSlot GetResearch()
    {
        return this.research;
    }

    public void SetResearch(BuildingSlot vm)
    {
        // Unsubscribing from the previous slot first keeps any earlier slot from refreshing this
        // view.
        if (this.research != null)
        {
            this.research.PropertyChanged -= new PropertyChangedEventHandler(this.OnResearchPropertyChanged);
        }
        this.research = vm;
        if (this.research != null)
        {
            this.research.PropertyChanged += new PropertyChangedEventHandler(this.OnResearchPropertyChanged);
        }
        this.Refresh();
    }

    private void Refresh()
    {
        // A null slot is handled the same as one that is not researching: the progress object is
        // hidden.
        if (this.research != null && this.research.IsResearching)
        {
            this.UIObject.GetChild("ResearchProgress").SetActive(true);
            this.UIObject.GetChild<UISlider>("ResearchProgress").value = this.research.ResearchProgress;
            this.UIObject.GetChild<UILabel>(new object[]
            {
                "ResearchProgress",
                "Time"
            }).text = TextHelper.FormatDuration(this.research.ResearchTime);
        }
        else
        {
            this.UIObject.GetChild("ResearchProgress").SetActive(false);
        }
    }

    private void OnResearchPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        this.Refresh();
    }

    protected override void _DisposeInternal()
    {
        // Binding null unsubscribes from the slot and hides the progress through Refresh.
        this.SetResearch(null);
    }
}
