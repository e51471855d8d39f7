/*
 * Card control for one troop. It loads the prefab of the troop type's tile, shows the amount and
 * gear icons, and greys out when the amount is zero or less or the card is disabled. It listens to
 * the troop's PropertyChanged so any change redraws the card, and it unsubscribes on dispose.
 */
using System;
using System.ComponentModel;
using Mineria.GUI;
using SH.Model;

public sealed class TroopCardControl : UIControl
{
	private TroopDetail m_IconLoader;
	private ITileProvider m_Host;
	private Troop m_Target;
	private Boolean m_Disabled;

	public TroopCardControl(Troop target, UnityEngine.GameObject parent, ITileProvider host) : base(StringTable.Get(-474640196), parent)
	{
		m_Host = host;
		m_Target = target;
		m_Target.PropertyChanged += _OnTargetPropertyChanged;

		m_IconLoader = new TroopDetail(UIObject.GetChild(StringTable.Get(-474636113)));
		// The card prefab comes from the host's tile at index 0 for this troop type.
		_gameObject.GetComponent<UIPrefabLoader>().Prefab = m_Host.GetTile(m_Target.Type, 0).visual.PrefabForCurrentVersion;

		_UpdateGui();
	}

	public Troop GetTroop()
	{
		return m_Target;
	}

	public Int32 GetWidth()
	{
		return UIObject.GetComponent<UIWidget>().width;
	}

	public void SetWidth(Int32 value)
	{
		UIObject.GetComponent<UIWidget>().width = value;
		// Icons are scaled from the new width: a width of 224 gives a size of 200 and a factor of
		// 1.12.
		m_IconLoader.Scale(value - 24);
		m_IconLoader.Scale(value / 200f);
		m_IconLoader.RearrangeIcons(m_IconLoader.GetGearCount());
	}

	public Int32 GetHeight()
	{
		return UIObject.GetComponent<UIWidget>().height;
	}

	public void SetHeight(Int32 value)
	{
		UIObject.GetComponent<UIWidget>().height = value;
	}

	public Boolean IsDisabled()
	{
		return m_Disabled;
	}

	public void SetDisabled(Boolean value)
	{
		// Redraws only when the value actually changes.
		if (m_Disabled != value)
		{
			m_Disabled = value;
			_UpdateGui();
		}
	}

	private void _OnTargetPropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		// Redraws on any property change, not only Amount.
		_UpdateGui();
	}

	private void _UpdateGui()
	{
		_gameObject.GetChild<UILabel>(StringTable.Get(-474635918)).text = String.Format(StringTable.Get(-474628156), m_Target.Amount);

		if (m_Target != null)
		{
			m_IconLoader.RearrangeIcons(m_Host.GetTile(m_Target.Type, 0));
		}

		// Grey when no troops are left or the card is disabled.
		UIObject.Grayscale(m_Target.Amount <= 0 || m_Disabled);
	}

	protected override void _DisposeInternal()
	{
		if (m_Target != null)
		{
			// Unsubscribing stops the troop's event from keeping this card alive and redrawing it
			// after dispose.
			m_Target.PropertyChanged -= _OnTargetPropertyChanged;
		}
		ResourceHelper.DestroyAndClear(ref m_IconLoader);
		base._DisposeInternal();
	}
}
