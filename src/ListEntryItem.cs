/*
 * Binds an ItemInfo2 record to a row in a virtualized list, showing the NatIcon prefab, a name and
 * a description. When the record has lord info, the row also shows a portrait and an alliance
 * title. MeasureSize and _UpdateItem both lead to the private overload, which also sets the row
 * height. Clicks pass the row to the constructor's callback.
 */
using Mineria;
using Mineria.Data;
using Mineria.GUI;
using SH.GUI;
using SH.Model;
using SH.Scene;
using UnityEngine;

public sealed class ListEntryItem : VirtualizedListItem2Base
{
	private UIPrefabLoader _NatLoader;
	private UIPrefabLoader _InnerIconLoader;
	private UILabel _NameLabel;
	private UILabel _AllianceTitleLabel;
	private UILabel _Description;

	// The prefab's name is not in the sources; it is named after the class.
	public ListEntryItem (GameObject parent, System.Action<ListEntryItem> callback) : base("ListEntryItem", parent) {
		// Child widgets are looked up by name once; without a callback, no click listener is
		// attached.
		_NatLoader = UIObject.GetChild<UIPrefabLoader>("NatIcon");
		_InnerIconLoader = UIObject.GetChild<UIPrefabLoader>("InnerIcon");
		_NameLabel = UIObject.GetChild<UILabel>("Name");
		_AllianceTitleLabel = UIObject.GetChild<UILabel>("AllianceTitle");
		_Description = UIObject.GetChild<UILabel>("Description");
		if (callback != null) {
			UIObject.GetEventListener().onClick = go => callback(this);
		}
	}

	#region Properties (3)
	public override void MeasureSize (object data) {
		// Fills the row with the given data so Item.height reflects it; a value that is not an
		// ItemInfo2 becomes null and leaves the row unchanged.
		_UpdateItem(data as ItemInfo2);
	}

	public override int
	Width {
		get { return Item.width; }
		// The data is applied again after the width changes.
		set {
			Item.width = value;
			_UpdateItem();
		}
	}

	public override int
	Height {
		get { return Item.height; }
		set {

		}
	}
	#endregion

	#region Methods (5)
	// Protected Methods (3) 

	protected override void _UpdateButton () {
	}

	protected override void _UpdateItem () {
		_UpdateItem(Data as ItemInfo2);
	}

	// Private Methods (2) 
	private void _UpdateItem(ItemInfo2 info)
	{
		// A null record leaves every widget as it was.
		if(info != null)
		{
			// With lord info, the row is 244 high and the description starts 144 below the top to
			// make room for the title; without it, the row is 204 high and the description starts
			// 84 below.
			if(info.lordInfo != null)
			{
				_InnerIconLoader.gameObject.SetActive(true);
				_InnerIconLoader.Prefab = info.lordInfo.PortraitPrefab;
				_AllianceTitleLabel.gameObject.SetActive(true);
				_AllianceTitleLabel.text = info.lordInfo.NameWithShortCode;


				_Description.GetComponent<UIWidget>().topAnchor.Set(1f, -144f);

				this.Item.height = 180 + 64;
			}
			else
			{
				_InnerIconLoader.gameObject.SetActive(false);
				_AllianceTitleLabel.gameObject.SetActive(false);


				_Description.GetComponent<UIWidget>().topAnchor.Set(1f, -84f);

				this.Item.height = 140 + 64;
			}


			_NatLoader.Prefab = info.IconUI;
			
			_NameLabel.text = info.Name;
			_Description.text = info.BonusDescription;


			// Anchors are refreshed after the height and the description's top anchor change.
			WidgetLayoutHelper.ResetAnchors(UIObject);
			WidgetLayoutHelper.ResetAnchors(UIObject);
		}
	}
	#endregion
}
