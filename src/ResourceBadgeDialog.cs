/*
 * Abstract base for hosted dialogs that show a VirtualizedBadgeView and, optionally, a header bar
 * with gold, crystal, mithril and gem counts. _InitializeDialog finds the view, lets the subclass
 * fill its container, sizes the container to the host's view rect, then positions and clips the
 * panel. After that it either subscribes to player and city changes or hides the header.
 * Subclasses must set ShowResources and IsReady before that call, because both sizing and
 * subscription read them.
 */
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public abstract class ResourceBadgeDialog : UIDialog, IHostedDialog
{
	protected bool ShowResources;

	protected bool IsReady;

	protected VirtualizedBadgeView BadgeView;

	public abstract IHostedDialogBackAction BackAction { get; }

	protected abstract void SetupContent(GameObject content, object data);

	public string DialogTitle()
	{
		return _host.Title;
	}

	public void DialogTitle(string val)
	{
		_host.Title = val;
	}

	/// <summary>
	/// Always returns true, whatever the host.
	/// </summary>
	public bool OnBack(IHostingDialog host)
	{
		return true;
	}

	public void OnRemoved(IHostingDialog host, IHostedDialog instance)
	{
		Dispose();
	}

	public UIDialog Dialog => this;

	protected UIWidget GetContainer()
	{
		return BadgeView.Container;
	}

	protected UIScrollView GetScrollView()
	{
		return BadgeView.ScrollView;
	}

	protected UIPanel GetPanel()
	{
		return BadgeView.Panel;
	}

	private int _AllianceHeaderHeight()
	{
		// The 5 adds a gap below the header; both the container height and the panel offset
		// subtract this total.
		return DialogObject.GetChild<UIWidget>("AllianceInfo").height + 5;
	}

	protected void _InitializeDialog(object data)
	{
        BadgeView = DialogObject.GetChild<VirtualizedBadgeView>("ScrollView");

        BadgeView.enabled = true;

        // The subclass fills the container before _OnResize sizes it.
        SetupContent(GetContainer().gameObject, data);

        _OnResize();

		Transform panelTr = GetPanel().transform;

		// When resources are shown, the panel is pushed down by the header height plus 5, then
		// offset by half of the view rect's y.
		panelTr.localPosition = new Vector3(0f, ((!ShowResources) ? 0 : (-_AllianceHeaderHeight())) + _host.ViewRect.y / 2f);

		GetPanel().baseClipRegion = new Vector4(0f, 0f, GetContainer().width, GetContainer().height);

        // The header stays only when both flags are set; otherwise it is hidden and nothing is
        // subscribed.
        if(ShowResources && IsReady)
        {
            // Both the player and the main city are watched, because gem is read from the player
            // and the other three amounts from the city.
            Player.Current.PropertyChanged += _OnPropertyChanged1;

            Player.Current.MainCity.PropertyChanged += _OnPropertyChanged1;

            _UpdateStatusBar();
        }
        else
        {
            DialogObject.GetChild("AllianceInfo").SetActive(false);
        }
	}

	private void _OnResize()
	{
		GetContainer().width = (int)_host.ViewRect.width;

		// With a view 800 high and a header 60 high, the container gets 800 - 65 = 735.
		GetContainer().height = (int)(_host.ViewRect.height - ((!ShowResources) ? 0 : _AllianceHeaderHeight()));

		// Integer division puts the container's top-left corner at the panel origin, for example x
		// -360 for a width of 720.
		GetContainer().transform.localPosition = new Vector3(GetContainer().width / -2, GetContainer().height / 2);
    }

	private void _UpdateStatusBar()
	{
		// The "0,0" format adds group separators and pads to at least two digits, so 1234567
		// becomes "1,234,567" and 5 becomes "05" in an English culture.
		DialogObject.GetChild<UILabel>("AllianceInfo", StringTable.igx(-474627752), StringTable.igx(-474624785)).text = Player.Current.MainCity.Gold.ToString("0,0");

		DialogObject.GetChild<UILabel>("AllianceInfo", StringTable.igx(-474627738), StringTable.igx(-474624785)).text = Player.Current.MainCity.Crystal.ToString("0,0");

		DialogObject.GetChild<UILabel>("AllianceInfo", StringTable.igx(-474627762), StringTable.igx(-474624785)).text = Player.Current.MainCity.Mithril.ToString("0,0");

		DialogObject.GetChild<UILabel>("AllianceInfo", StringTable.igx(-474628465), StringTable.igx(-474624785)).text = Player.Current.Gem.ToString("0,0");
	}

	private void _OnPropertyChanged1(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		PropertyNameCollection changes = new PropertyNameCollection(e);

        // Any one of the four watched names triggers a refresh of the whole bar.
        if (changes.Contains(
            StringTable.igx(-474627752),
            StringTable.igx(-474627738),
            StringTable.igx(-474627762),
            StringTable.igx(-474628465)))
        {
            _UpdateStatusBar();
        }
	}

	protected override void _DestroyDialog()
	{
        ResourceHelper.DestroyAndClear(ref BadgeView);

		// Unsubscribes without checking the flags; removing a handler that was never added has no
		// effect on a C# event.
		Player.Current.PropertyChanged -= _OnPropertyChanged1;

		Player.Current.MainCity.PropertyChanged -= _OnPropertyChanged1;
    }
}
