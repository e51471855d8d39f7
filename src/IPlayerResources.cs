/*
 * Exposes read-only loads and settable Crystal, Mithril, Gold and Honor, raising property-change
 * notifications.
 */
using System.ComponentModel;

public interface IPlayerResources : INotifyPropertyChanged {
    long ResourceLoad { get; }
    long GoldLoad { get; }
    long Crystal { get; set; }
    long Mithril { get; set; }
    long Gold { get; set; }
    float Honor { get; set; }
}
