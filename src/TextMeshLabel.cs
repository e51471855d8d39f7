using UnityEngine;

/// <summary>
/// Wraps a loaded prefab instance that holds a TextMesh ("AlphaTextMesh") and a sphere child
/// ("AlphaSphere").
/// </summary>
public sealed class TextMeshLabel : Mineria.Data.DisposableObject
{
  GameObject _alphaObject;
  GameObject _alphaSphere;
  TextMesh _alphaText;

  public TextMeshLabel(string planetname, Transform parent)
  {
    this.Initialize(planetname, parent);
  }

  /// <summary>
  /// Uses the "AlphaPlanet" resource when no name is given.
  /// </summary>
  public TextMeshLabel(Transform parentTransform)
  {
    this.Initialize("AlphaPlanet", parentTransform);
  }

  public GameObject GetRootObject()
  {
    return _alphaObject;
  }
  public GameObject GetChildObject()
  {
    return _alphaSphere;
  }

  public string GetText()
  {
    return _alphaText.text;
  }
  public void SetText(string value)
  {
    _alphaText.text = value;
  }

  public Color GetColor()
  {
    return _alphaText.color;
  }
  public void SetColor(Color value)
  {
    _alphaText.color = value;
  }

  void Initialize(string planetname, Transform parentTransform)
  {
    // The prefab must contain children named "AlphaTextMesh" and "AlphaSphere", since both are
    // looked up by name.
    _alphaObject = ResourceHelper.LoadInstance(planetname);
    _alphaObject.transform.parent = parentTransform;

    _alphaText = _alphaObject.GetChild<TextMesh>("AlphaTextMesh");
    _alphaSphere = _alphaObject.GetChild("AlphaSphere");
  }

  /// <summary>
  /// Child references are cleared before the root is destroyed, because they live under it.
  /// </summary>
  protected override void _DisposeInternal()
  {
    _alphaText = null;
    _alphaSphere = null;
    ResourceHelper.DestroyAndClear(ref _alphaObject);
  }
}
