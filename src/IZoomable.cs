/*
 * Exposes zoom bounds plus settable Zoom and ZoomValue, raising property-change notifications.
 */
using System.ComponentModel;

public interface IZoomable : INotifyPropertyChanged {
    float ZoomMax { get; }
    float ZoomMin { get; }
    float Zoom { get; set; }
    float ZoomValue { get; set; }
}
