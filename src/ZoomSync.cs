/*
 * Keeps a menu model's zoom and a zoomable target in step in both directions through their
 * PropertyChanged events, and plays a sound and opens the main menu on the menu's long press. The
 * menu is first set from the target's zoom; disposal detaches the handlers and drops both
 * references.
 */
using System;
using System.ComponentModel;
using Mineria.Audio;
using Mineria.Data;
using Mineria.GUI;

public sealed class ZoomSync : DisposableObject
{
	private MenuModel menu;

	private IZoomable zoomable;

	public ZoomSync(MenuModel model, IZoomable target)
	{
		menu = model;
		zoomable = target;
		zoomable.PropertyChanged += OnZoomablePropertyChanged;
		menu.PropertyChanged += OnMenuPropertyChanged;
		menu.AddLongPressListener(new EventHandler(OnMenuChanged));
		menu.AddItemSelectedListener(new MenuModel.ItemSelectedHandler(OnCategorySelected));
		// Seeds the menu from the target, so the target's zoom wins at start.
		menu.SetZoomSilently(zoomable.Zoom);
	}

	private void OnMenuChanged(object sender, EventArgs e)
	{
		AudioManager.PlaySound(StringTable.igx(-474647665));
		MainMenuDialog2.Show();
	}

	protected override void _DisposeInternal()
	{
		// The null checks make a second disposal skip both blocks.
		if (menu != null)
		{
			menu.PropertyChanged -= OnMenuPropertyChanged;
			menu.RemoveItemSelectedListener(new MenuModel.ItemSelectedHandler(OnCategorySelected));
			menu.RemoveLongPressListener(new EventHandler(OnMenuChanged));
			menu = null;
		}
		if (zoomable != null)
		{
			zoomable.PropertyChanged -= OnZoomablePropertyChanged;
			zoomable = null;
		}
	}

	private void OnCategorySelected(MenuModel.MenuCategory category)
	{
	}

	private void OnZoomablePropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		PropertyNameCollection propertyNameCollection = new PropertyNameCollection(e);
		if (propertyNameCollection.Contains(StringTable.igx(-474627195)))
		{
			// Target-to-menu goes through SetZoomSilently, while menu-to-target assigns Zoom; both
			// handlers react to the same property name.
			menu.SetZoomSilently(zoomable.Zoom);
		}
	}

	private void OnMenuPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		PropertyNameCollection propertyNameCollection = new PropertyNameCollection(e);
		if (propertyNameCollection.Contains(StringTable.igx(-474627195)))
		{
			zoomable.Zoom = menu.Zoom;
		}
	}
}
