using System;
using Mineria.Utils;
using UnityEngine;

/// <summary>
/// Item handler that shows or removes a map overlay for a socket. The generic Handle(object) does
/// nothing.
/// </summary>
public sealed class ZoneOverlay : IItemHandler
{
  public ZoneOverlay()
  {
  }

  public int Code
  {
    get { return -3; }
  }

  public string Name
  {
    get { return GetType().Name; }
  }

  public object Payload
  {
    get { return null; }
  }

  public object Result
  {
    get { return null; }
  }

  public Type PayloadType
  {
    get { return null; }
  }

  public Type ResultType
  {
    get { return null; }
  }

  public bool IsBlocking
  {
    get { return false; }
  }

  bool IItemHandler.Handle() { return IsBlocking; }
  int IItemHandler.ActionCode { get { return Code; } }
  object IItemHandler.RequestData { get { return Payload; } }
  Type IItemHandler.ResponseType { get { return ResultType; } }

  public void Handle(object value)
  {
  }

  public void Handle(ManagedSocket zone)
  {
    // Deferred through UpdateManager so the GameObject work runs from the update loop.
    UpdateManager.BeginInvoke(() => ApplyZoneMarker(zone));
  }

  public static void ApplyZoneMarker(ManagedSocket zone)
  {
    if (GameViewHelper.GetRootObject())
    {
      // The overlay name includes the socket tag, so each socket gets at most one overlay and it
      // can be found again later.
      string indicatorName = StringTable.igx(-474676672) + zone.Tag();
      var indicator = GameViewHelper.GetRootObject().GetChild(indicatorName);
      if (indicator == null && zone.IsOnline())
      {
        indicator = ResourceHelper.AddResourceChild(StringTable.igx(-474676689), GameViewHelper.GetRootObject());
        indicator.name = indicatorName;
        // A high panel depth keeps the overlay drawn above the other UI panels under the root.
        indicator.GetComponent<UIPanel>().depth = 4999;
      }
      else if (indicator != null && !zone.IsOnline())
      {
        ResourceHelper.DestroyAndClear(ref indicator);
      }
    }
  }
}
