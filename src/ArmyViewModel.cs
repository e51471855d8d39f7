/*
 * Wraps an Army for binding. Crystal, Mithril and Gold read and write straight through to the
 * army. Resource and gold loads are snapshots taken at construction from the tile provider. Honor
 * is kept only in this object. Property changes raised by the army are re-raised here until the
 * object is disposed.
 */
using System.ComponentModel;
using SH.Model;

public sealed class ArmyViewModel : Mineria.Data.ObservableEntity, IPlayerResources, INotifyPropertyChanged
{
    private Army army;
    private long resourceLoad;
    private long goldLoad;
    private float honor;

    public ArmyViewModel(Army army, ITileProvider tiles)
    {
        // Computed once; later changes to the army or the tiles do not update ResourceLoad or
        // GoldLoad.
        resourceLoad = army.GetArmyResourceLoad(tiles);
        goldLoad = army.GetArmyGoldLoad(tiles);
        this.army = army;
        // This subscription keeps the view model reachable from the army until _DisposeInternal
        // removes it.
        this.army.PropertyChanged += HandleArmyPropertyChanged;
    }

    public long ResourceLoad
    {
        get { return resourceLoad; }
    }

    public long GoldLoad
    {
        get { return goldLoad; }
    }

    public long Crystal
    {
        get { return army.Crystal; }
        set { army.Crystal = value; }
    }

    public long Mithril
    {
        get { return army.Mithril; }
        set { army.Mithril = value; }
    }

    public long Gold
    {
        get { return army.Gold; }
        set { army.Gold = value; }
    }

    public float Honor
    {
        get { return honor; }
        // Unlike the resource properties, Honor is never written to the army and raises its own
        // change notification through _SetProperty.
        set { _SetProperty<float>("Honor", ref honor, value); }
    }

    protected override void _DisposeInternal()
    {
        army.PropertyChanged -= HandleArmyPropertyChanged;
        base._DisposeInternal();
    }

    private void HandleArmyPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // The army's original sender and event args are passed on unchanged.
        _NotifyPropertyChanged(sender, e);
    }
}
