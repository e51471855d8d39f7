/*
 * Shows crystal, mithril and gold levels of a city and keeps them current by listening to the
 * city's PropertyChanged event. The base class holds current and maximum values and the three bar
 * animations. This control also adds one slider per resource for the locked share, shown only
 * while the city is under attack, and swaps each bar's sprite by whether any of that resource is
 * available. Each property change updates only the bars it names. Clicking a bar opens an item
 * selection dialog for that resource. Disposal unsubscribes from the city, and this subscription
 * is the only link between the city and the control.
 */
using System;
using System.ComponentModel;
using Mineria;
using Mineria.Data;
using Mineria.Utils;
using SH.GUI.Control;
using SH.GUI.Dialog;
using UnityEngine;

public sealed class ResourceBarsControl : ResourceBarBase
{
	CityBase m_Storage;
	bool m_Up;

	UISlider m_CrystalBar;
	UISlider m_MithrilBar;
	UISlider m_GoldBar;

	public ResourceBarsControl(CityBase s, GameObject go) : base(go)
	{
		m_Storage = s;
		SetPrimaryMax(m_Storage.CrystalStorage);
		SetSecondaryMax(m_Storage.MithrilStorage);
		SetTertiaryMax(m_Storage.GoldStorage);
		SetPrimaryCurrent(m_Storage.Crystal);
		SetSecondaryCurrent(m_Storage.Mithril);
		SetTertiaryCurrent(m_Storage.Gold);

		m_CrystalBar = go.GetChild<UISlider>(StringTable.igx(-474627738), StringTable.igx(-474652300));
		m_MithrilBar = go.GetChild<UISlider>(StringTable.igx(-474627762), StringTable.igx(-474652300));
		m_GoldBar = go.GetChild<UISlider>(StringTable.igx(-474627752), StringTable.igx(-474652300));

		MineriaExtensions.GetEventListener(go.GetChild(StringTable.igx(-474627738), StringTable.igx(-474635681))).onClick = CrystalStorageOnClick;
		MineriaExtensions.GetEventListener(go.GetChild(StringTable.igx(-474627762), StringTable.igx(-474635681))).onClick = MithrilStorageOnClick;
		MineriaExtensions.GetEventListener(go.GetChild(StringTable.igx(-474627752), StringTable.igx(-474635681))).onClick = GoldStorageOnClick;

		// Subscribing last means no change event arrives before the sliders are found.
		m_Storage.PropertyChanged += _DataPropertyChangedHandler;
	}

	protected override void _DisposeInternal()
	{
		// The null check makes a second dispose do nothing; unsubscribing keeps the city from
		// calling into a disposed control.
		if (m_Storage != null)
		{
			m_Storage.PropertyChanged -= _DataPropertyChangedHandler;
			m_Storage = null;
		}
	}

	void _SetProgressBars()
	{
		if (m_Storage.IsUnderAttack)
		{
			m_CrystalBar.gameObject.SetActive(true);
			m_MithrilBar.gameObject.SetActive(true);
			m_GoldBar.gameObject.SetActive(true);
			// The float cast makes this a fractional division, so 250 locked of 1000 storage gives
			// a slider value of 0.25.
			m_CrystalBar.value = (float)m_Storage.LockedCrystal / m_Storage.CrystalStorage;
			m_MithrilBar.value = (float)m_Storage.LockedMithril / m_Storage.MithrilStorage;
			m_GoldBar.value = (float)m_Storage.LockedGold / m_Storage.GoldStorage;

			// A bar whose resource has nothing available gets the shared sprite; the same choice
			// is made again on each resource change.
			_SetProgressBar(PrimaryAnimation, m_Storage.CrystalAvailable > 0 ? StringTable.igx(-474652351) : StringTable.igx(-474652330));
			_SetProgressBar(SecondaryAnimation, m_Storage.MithrilAvailable > 0 ? StringTable.igx(-474652383) : StringTable.igx(-474652330));
			_SetProgressBar(TertiaryAnimation, m_Storage.GoldAvailable > 0 ? StringTable.igx(-474652368) : StringTable.igx(-474652330));
		}
		else
		{
			m_CrystalBar.gameObject.SetActive(false);
			m_MithrilBar.gameObject.SetActive(false);
			m_GoldBar.gameObject.SetActive(false);

			_SetProgressBar(PrimaryAnimation, StringTable.igx(-474652351));
			_SetProgressBar(SecondaryAnimation, StringTable.igx(-474652383));
			_SetProgressBar(TertiaryAnimation, StringTable.igx(-474652368));
		}
	}

	void _SetProgressBar(ResourceAnimation animation, string normalSprite)
	{
		// The cast throws if Progress is not a UIProgressBar; a foreground that is not a UISprite
		// is left unchanged.
		UISprite sprite = ((UIProgressBar)animation.Progress).foregroundWidget as UISprite;
		if (sprite != null)
		{
			sprite.spriteName = normalSprite;
		}
	}

	void _PopResource()
	{
		// m_Up latches after one message, so repeated drops during one attack show it once, half a
		// second later, until the property that resets m_Up in the change handler next changes.
		if (!m_Up)
		{
			if (m_Storage.IsUnderAttack)
			{
				m_Up = true;
				UpdateManager.BeginInvoke(()=>{
				                          	MessageDialog2.ShowMessage(Localization.Get(StringTable.igx(-474652205)));
				                          }, 0.5f);
			}
		}
	}

	void _DataPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
	{
		// Each name is tested on its own, so one event can update several bars.
		PropertyNameCollection names = new PropertyNameCollection(e);
		if (names.Contains(StringTable.igx(-474652413)))
		{
			m_Up = false;
			_SetProgressBars();
		}
		if (names.Contains(StringTable.igx(-474627738)))
		{
			// The old value is read before SetPrimaryCurrent, so a drop is detected against what
			// was shown. Drops during battle-loss processing bring no message.
			if (GetPrimaryCurrent() > m_Storage.Crystal && !m_Storage.IsProcessingBattleLoss)
			{
				_PopResource();
			}
			SetPrimaryCurrent(m_Storage.Crystal);
			_SetProgressBar(PrimaryAnimation, m_Storage.CrystalAvailable > 0 ? StringTable.igx(-474652351) : StringTable.igx(-474652330));
		}
		if (names.Contains(StringTable.igx(-474627762)))
		{
			if (GetSecondaryCurrent() > m_Storage.Mithril && !m_Storage.IsProcessingBattleLoss)
			{
				_PopResource();
			}
			SetSecondaryCurrent(m_Storage.Mithril);
			_SetProgressBar(SecondaryAnimation, m_Storage.MithrilAvailable > 0 ? StringTable.igx(-474652383) : StringTable.igx(-474652330));
		}
		if (names.Contains(StringTable.igx(-474627752)))
		{
			if (GetTertiaryCurrent() > m_Storage.Gold && !m_Storage.IsProcessingBattleLoss)
			{
				_PopResource();
			}
			SetTertiaryCurrent(m_Storage.Gold);
			_SetProgressBar(TertiaryAnimation, m_Storage.GoldAvailable > 0 ? StringTable.igx(-474652368) : StringTable.igx(-474652330));
		}
		if (names.Contains(StringTable.igx(-474652393)))
		{
			// The slider ratios divide by storage, so a new maximum redraws every bar.
			SetPrimaryMax(m_Storage.CrystalStorage);
			_SetProgressBars();
		}
		if (names.Contains(StringTable.igx(-474652168)))
		{
			SetSecondaryMax(m_Storage.MithrilStorage);
			_SetProgressBars();
		}
		if (names.Contains(StringTable.igx(-474652211)))
		{
			SetTertiaryMax(m_Storage.GoldStorage);
			_SetProgressBars();
		}
	}

	static void CrystalStorageOnClick(GameObject go)
	{
		// The three click handlers differ only in the third argument: 0 for crystal, 1 for
		// mithril, 2 for gold.
		ItemSelectionDialog.Create(FullScreenDialog.ShowBlue(), 9, 0, null, ItemActionDialog2.ItemSource.Resource);
	}

	static void MithrilStorageOnClick(GameObject go)
	{
		ItemSelectionDialog.Create(FullScreenDialog.ShowBlue(), 9, 1, null, ItemActionDialog2.ItemSource.Resource);
	}

	static void GoldStorageOnClick(GameObject go)
	{
		ItemSelectionDialog.Create(FullScreenDialog.ShowBlue(), 9, 2, null, ItemActionDialog2.ItemSource.Resource);
	}
}
