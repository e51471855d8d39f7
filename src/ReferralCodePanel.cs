/*
 * Drives a panel for referral codes. The constructor finds the child widgets by path, and getters
 * expose them to callers. Refresh hides the root and then picks one of four layouts from the
 * player's referral eligibility and referral state and from two PlayerPrefs flags, setting
 * visibility, title, button label, position and height for that layout. The panel only reads those
 * flags; _prefsKey tells callers which flag the notice on screen belongs to. Anchors are reset
 * only when the panel ends up visible.
 */
using UnityEngine;
using Mineria.GUI;

internal sealed class ReferralCodePanel : Mineria.Data.DisposableObject
{
	UIWidget _root;
	GameObject _shareRow;
	GameObject _giftPanel;
	GameObject _devicePanel;
	UIInput _codeInput;
	/// <summary>
	/// Set only by the two notice layouts; other layouts leave whatever value was there before, or
	/// null.
	/// </summary>
	string _prefsKey;
	UILabel _infoLabel;
	UILocalize _title;

	public ReferralCodePanel( UIWidget root )
	{
		_root = root;
		_title = MineriaExtensions.GetChild<UILocalize>( root, "Content", "Title" );
		_infoLabel = MineriaExtensions.GetChild<UILabel>( root, "Content", "Description" );
		_codeInput = MineriaExtensions.GetChild<UIInput>( root, "CodeInput" );
		_shareRow = MineriaExtensions.GetChild( root, "ActionButton" );
		_giftPanel = MineriaExtensions.GetChild( root, "GiftPrefab" );
		_devicePanel = MineriaExtensions.GetChild( root, "DeviceNotice" );
	}

	public UIWidget GetRoot()
	{
		return _root;
	}

	public GameObject GetShareRow()
	{
		return _shareRow;
	}

	public GameObject GetGiftPanel()
	{
		return _giftPanel;
	}

	public GameObject GetDevicePanel()
	{
		return _devicePanel;
	}

	public string GetEnteredCode()
	{
		return _codeInput.value;
	}

	public string GetPrefsKey()
	{
		return _prefsKey;
	}

	protected override void _DisposeInternal()
	{
	}

	public void Refresh()
	{
		// The root starts hidden and only a branch with content shows it again, so a referred
		// player with no joining reward, or a notice whose flag is already set, leaves the panel
		// hidden.
		_root.gameObject.SetActive( false );

		if( Player.Current.IsLevelEligibleForReferral )
		{
			if( Player.Current.IsReferred )
			{
				GiftOffer reward = Player.Current.Gifts.JoiningReward;
				if( reward != null )
				{
					_root.gameObject.SetActive( true );
					_giftPanel.SetActive( true );
					_codeInput.gameObject.SetActive( false );
					_shareRow.SetActive( true );
					_infoLabel.gameObject.SetActive( false );
					_giftPanel.GetComponent<UIPrefabLoader>().Prefab = reward.Title;
					_title.enabled = true;
					_title.key = "REFERRAL_JOINED_TITLE";
					// After the key changes, the label is asked to relocalize, so the new text
					// appears at once.
					_title.SendMessage( "OnLocalize" );
					_shareRow.transform.localPosition = new Vector3( 0f, -480f, 0f );
					MineriaExtensions.GetChild<UILocalize>( _shareRow, "Label" ).key = "BUTTON_CLAIM";
					MineriaExtensions.GetChild<UILocalize>( _shareRow, "Label" ).SendMessage( "OnLocalize" );
					// Example: a gift panel at y -200 gives a height of abs(-200 - 300) = 500.
					_root.height = (int)Mathf.Abs( _giftPanel.transform.localPosition.y - 300f );
				}
			}
			else if( Player.Current.IsReferredDevice )
			{
				// The device notice shows only while this flag is 0; Refresh itself never sets it.
				if( PlayerPrefs.GetInt( "ReferralDeviceNoticeShown", 0 ) == 0 )
				{
					_root.gameObject.SetActive( true );
					_giftPanel.SetActive( false );
					_codeInput.gameObject.SetActive( false );
					_shareRow.SetActive( false );
					_infoLabel.gameObject.SetActive( false );
					_title.enabled = true;
					_title.key = "REFERRAL_DEVICE_ALREADY_USED";
					_title.SendMessage( "OnLocalize" );
					_title.GetComponent<UILabel>().color = GameViewHelper.GetOrangeColor();
					_prefsKey = "ReferralDeviceNoticeShown";
					_devicePanel.SetActive( true );
					_root.height = 400;
				}
			}
			else
			{
				_root.gameObject.SetActive( true );
				_giftPanel.SetActive( false );
				_codeInput.gameObject.SetActive( true );
				_shareRow.SetActive( true );
				_infoLabel.gameObject.SetActive( true );
				// The info label is kept 300 units narrower than the root.
				_infoLabel.width = _root.width - 300;

				// The settings flag picks both the text key and the setting value that is inserted
				// into it.
				if( GameSettings2.Current.EnableCityLevelAsReferralCodeCap )
				{
					_infoLabel.text = TextHelper.FormatLocalized( "REFERRAL_CITY_LEVEL_CAP", new object[] { GameSettings2.Current.MaxDiscountTiers } );
				}
				else
				{
					_infoLabel.text = TextHelper.FormatLocalized( "REFERRAL_LEVEL_CAP", new object[] { GameSettings2.Current.MaxAllianceInvites } );
				}

				_title.enabled = true;
				_title.key = "REFERRAL_ENTER_CODE";
				_title.SendMessage( "OnLocalize" );
				_shareRow.transform.localPosition = new Vector3( 0f, -400f, 0f );
				MineriaExtensions.GetChild<UILocalize>( _shareRow, "Label" ).key = "BUTTON_SUBMIT";
				MineriaExtensions.GetChild<UILocalize>( _shareRow, "Label" ).SendMessage( "OnLocalize" );
				// The height follows the printed text. Example: label y -100 and printed height 60
				// give abs(-100 - 60 - 40) + 20 = 220.
				_root.height = (int)Mathf.Abs( _infoLabel.transform.localPosition.y - _infoLabel.printedSize.y - 40f ) + 20;
			}
		}
		else if( PlayerPrefs.GetInt( "ReferralLevelNoticeShown", 0 ) == 0 )
		{
			_root.gameObject.SetActive( true );
			_giftPanel.SetActive( false );
			_codeInput.gameObject.SetActive( false );
			_shareRow.SetActive( false );
			_infoLabel.gameObject.SetActive( false );
			// The localize component is disabled here, and the cap text is written straight to the
			// title's label.
			_title.enabled = false;

			if( GameSettings2.Current.EnableCityLevelAsReferralCodeCap )
			{
				_title.GetComponent<UILabel>().text = TextHelper.FormatLocalized( "REFERRAL_CITY_LEVEL_CAP", new object[] { GameSettings2.Current.MaxDiscountTiers } );
			}
			else
			{
				_title.GetComponent<UILabel>().text = TextHelper.FormatLocalized( "REFERRAL_LEVEL_CAP", new object[] { GameSettings2.Current.MaxAllianceInvites } );
			}

			_title.GetComponent<UILabel>().color = GameViewHelper.GetOrangeColor();
			_prefsKey = "ReferralLevelNoticeShown";
			_devicePanel.SetActive( true );
			_root.height = 400;
		}

		// The anchors are reset only when one of the branches left the panel visible.
		if( _root.gameObject.activeSelf )
		{
			WidgetLayoutHelper.ResetAnchors( _root.gameObject );
		}
	}
}
