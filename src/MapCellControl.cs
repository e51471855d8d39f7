/*
 * Base control for a cell in a map action dialog. A click runs _OnActivate only when _CanActivate
 * allows it, and by default that needs a map cell selected in the host dialog. Subclasses override
 * both hooks.
 */
using System;
using Mineria.GUI;
using SH.Model;

public class MapCellControl : UIControl
{
	protected SH.GUI.Dialog.MapActionDialog dialog;

	public MapCellControl(
		String prefabNameKey,
		UnityEngine.GameObject parentObject,
		SH.GUI.Dialog.MapActionDialog hostDialog) : base(prefabNameKey, parentObject)
	{
		dialog = hostDialog;

		UIObject.GetEventListener().onClick = _OnClick;
	}

	protected MapCell GetSelectedCell()
	{
		return dialog.SelectedMapCell;
	}

	public bool CanActivate()
	{
		return _CanActivate();
	}

	protected virtual void _OnActivate()
	{
	}

	protected virtual bool _CanActivate()
	{
		return GetSelectedCell() != null;
	}

	private void _OnClick(UnityEngine.GameObject gameObject)
	{
		if (_CanActivate())
		{
			_OnActivate();
		}
	}
}
