/*
 * Drives one troop slot in the UI, showing either a troop's count and unit view or an empty
 * background, and reporting clicks to registered handlers. SetTroop moves the property-change
 * subscription from the old troop to the new one, and each setter and watched property change
 * redraws through _RefreshTroop. The disabled flag changes the background only when the slot is
 * empty, and clicking a disabled slot shows a message instead of raising the event.
 */
using System;
using SH.Model;
using UnityEngine;
using Mineria.GUI;
using Mineria;
using System.ComponentModel;
using Mineria.Data;

public sealed class TroopSlot : DisposableObject
{
	private DisposableEvent _changed = new DisposableEvent();
	
	private Troop _troop;
	
	private UISprite _spriteBackground;
	
	private UILabel _labelCount;
	
	private UIPrefabLoader _unitViewLoader;

	private ITileProvider _tileProvider;
	
	private bool _isDisabled;
	
	private bool _isSelected;
	
	private GameObject _containerObject;

	public TroopSlot(GameObject containerObject, ITileProvider tileProvider)
	{
		_unitViewLoader = containerObject.GetChild<UIPrefabLoader>(StringTable.igx(-474645976));
		_labelCount = containerObject.GetChild<UILabel>(StringTable.igx(-474635918));
		_spriteBackground = containerObject.GetChild<UISprite>(StringTable.igx(-474645968));
		_containerObject = containerObject;
		_tileProvider = tileProvider;

		// The click handler is wired up once, in the constructor.
		containerObject.GetEventListener().onClick = _OnClick;
	}

	#region public Troop GetTroop()
	
	public Troop GetTroop()
	{
		return _troop;
	}
	#endregion
	
	#region public void SetTroop(Troop value)
	
	public void SetTroop(Troop value)
	{
		// The old troop is unsubscribed before the swap, so a replaced troop no longer triggers
		// redraws here.
		if (_troop != null)
			_troop.PropertyChanged -= _OnTroopPropertyChanged;

		_troop = value;

		if (_troop != null)
			_troop.PropertyChanged += _OnTroopPropertyChanged;

		_RefreshTroop();
	}
	#endregion
	
	#region public void AddSelectedHandler(System.EventHandler value)
	
	public void AddSelectedHandler(System.EventHandler value)
	{
		// Handlers registered here are raised by _OnClick when the slot is not disabled.
		_changed.Register(value);
	}
	#endregion
	
	#region public void RemoveSelectedHandler(EventHandler value)
	
	public void RemoveSelectedHandler(EventHandler value)
	{
		_changed.Unregister(value);
	}
	#endregion
	
	#region public bool GetIsDisabled()
	
	public bool GetIsDisabled()
	{
		return _isDisabled;
	}
	#endregion
	
	#region public void SetIsDisabled(bool value)
	
	public void SetIsDisabled(bool value)
	{
		_isDisabled = value;
		_RefreshTroop();
	}
	#endregion
	
	#region public bool GetIsSelected()
	
	public bool GetIsSelected()
	{
		return _isSelected;
	}
	#endregion
	
	#region public void SetIsSelected(bool value)
	
	public void SetIsSelected(bool value)
	{
		_isSelected = value;
		_RefreshTroop();
	}
	#endregion
	
	#region public GameObject GetRootObject()
	
	public GameObject GetRootObject()
	{
		return _containerObject;
	}
	#endregion
	
	#region protected override void _DisposeInternal()
	
	protected override void _DisposeInternal()
	{
		_changed.Dispose();
		// Passing null detaches from the troop and leaves the slot in its empty look.
		SetTroop(null);
	}
	#endregion
	
	#region private void _OnTroopPropertyChanged(object sender, PropertyChangedEventArgs e)
	
	private void _OnTroopPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		var propertyNames = new PropertyNameCollection(e);

		// Only a change to the one watched property causes a redraw.
		if (propertyNames.Contains(StringTable.igx(-474631756)))
			_RefreshTroop();
	}
	#endregion
	
	#region private void _RefreshTroop()
	
	private void _RefreshTroop()
	{
		// A troop hides the background, shows the count, loads its unit prefab from the tile
		// provider and picks the sprite from the selection flag; the disabled flag is not used
		// here.
		if (_troop != null)
		{
			_spriteBackground.gameObject.SetActive(false);
			_labelCount.gameObject.transform.parent.gameObject.SetActive(true);
			_labelCount.text = _troop.Amount.ToString(StringTable.igx(-474631807));
			_unitViewLoader.Prefab = _tileProvider.GetTile(_troop.Type, 0).visual.AltPrefab;

			var spriteLoader = _unitViewLoader.GetComponent<UISprite>();
			spriteLoader.spriteName = _isSelected ? StringTable.igx(-474636101) : StringTable.igx(-474628164);
			return;
		}

		// An empty slot shows the background, with a sprite chosen by the disabled flag, hides the
		// count and unloads the unit prefab.
		_spriteBackground.gameObject.SetActive(true);
		_spriteBackground.spriteName = _isDisabled ? StringTable.igx(-474646010) : StringTable.igx(-474645996);
		_labelCount.gameObject.transform.parent.gameObject.SetActive(false);
		var s = _unitViewLoader.GetComponent<UISprite>();
		s.spriteName = _isSelected ? StringTable.igx(-474636158) : StringTable.igx(-474635928);
		_unitViewLoader.Prefab = null;
	}
	#endregion
	
	#region void _OnClick(GameObject sender)
	
	private void _OnClick(GameObject sender)
	{
		// Disabled slots show a message instead of raising the event.
		if (!_isDisabled)
			_changed.Invoke(this, null);
		else MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474645766)));
	}
	#endregion
}
