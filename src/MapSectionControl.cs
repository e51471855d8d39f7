/*
 * Lays out one clickable child control per world-map continent under a scalable root. Each control
 * is placed on a grid relative to a chosen centre continent. Clicks raise a selection event for
 * registered handlers, and FindSectionAt maps a point back to a continent. Disposal releases the
 * event and destroys every child.
 */
using System.Collections.Generic;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed class MapSectionControl : UIControl
{
    private DisposableEvent _sectionSelectedEvent;
    private GameObject _scaleRoot;
    private List<KingdomSectionControl> _sections;
    private Continent _centerSection;

    // The prefab's name is not in the sources; it is named after the class.
    public MapSectionControl(GameObject parent, Continent centerSection) : base("MapSectionControl", parent)
    {
        _sectionSelectedEvent = new DisposableEvent();
        _scaleRoot = UIObject.GetChild(StringTable.Get(-474641470));
        _sections = new List<KingdomSectionControl>();

        foreach (Continent continent in WorldMap.Current.Continents)
        {
            // section is declared inside the loop body, so each click handler captures its own
            // control and not the last one built.
            KingdomSectionControl section = new KingdomSectionControl(_scaleRoot);
            section.SetSection(continent);
            // A tap on a section reports it to the listeners.
            section.UIObject.GetEventListener().onClick = go => _sectionSelectedEvent.Invoke(section.GetSection());
            _sections.Add(section);
        }

        SetCenterSection(centerSection);
    }

    public void AddScaleListener(SectionSelectedHandler handler)
    {
        _sectionSelectedEvent.Register(handler);
    }

    public void RemoveScaleListener(SectionSelectedHandler handler)
    {
        _sectionSelectedEvent.Unregister(handler);
    }

    public float GetScale()
    {
        return _scaleRoot.transform.localScale.x;
    }

    public void SetScale(float scale)
    {
        // Scale is uniform, which is why GetScale reads only the x component.
        _scaleRoot.transform.localScale = Vector3.one * scale;
    }

    public Continent GetCenterSection()
    {
        return _centerSection;
    }

    public void SetCenterSection(Continent section)
    {
        _centerSection = section;
        UpdateSectionPositions();
    }

    public Continent FindSectionAt(Vector2 position)
    {
        // Each grid cell spans the default section width or height times 128 units. The rect is
        // centred on the section's layout position, so with width 8 a section one column right of
        // centre covers x 512 to 1536. The point is in the unscaled layout space, and the first
        // match wins.
        int width = WorldMap.Current.DefaultContinentSectionWidth * 128;
        int height = WorldMap.Current.DefaultContinentSectionHeight * 128;
        Continent found = null;

        for (int i = 0; i < _sections.Count; i++)
        {
            var section = _sections[i].GetSection();
            var bounds = new Rect((section.GridX - GetCenterSection().GridX - 0.5f) * width, (section.GridY - GetCenterSection().GridY - 0.5f) * height, width, height);

            if (bounds.Contains(position))
            {
                found = section;
                break;
            }
        }

        return found;
    }

    private void UpdateSectionPositions()
    {
        int width = WorldMap.Current.DefaultContinentSectionWidth * 128;
        int height = WorldMap.Current.DefaultContinentSectionHeight * 128;

        for (int i = 0; i < _sections.Count; i++)
        {
            var section = _sections[i].GetSection();
            _sections[i].UIObject.transform.localPosition = new Vector3((section.GridX - GetCenterSection().GridX) * width, (section.GridY - GetCenterSection().GridY) * height, 0f);
            // The named child is shown on every section except the centre one.
            MineriaExtensions.GetChild(_sections[i].UIObject, StringTable.Get(-474631528)).SetActive(section.Id != GetCenterSection().Id);
        }
    }

    protected override void _DisposeInternal()
    {
        // The event is disposed before the children are destroyed, and base disposal runs last.
        _sectionSelectedEvent.Dispose();

        if (_sections != null)
        {
            for (int i = 0; i < _sections.Count; i++)
            {
                ResourceHelper.DestroyObject(_sections[i]);
            }

            _sections.Clear();
        }

        base._DisposeInternal();
    }

    public delegate void SectionSelectedHandler(Continent section);
}
