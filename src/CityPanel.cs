/*
 * Shows a player's name, level, power progress, points, buff timers and shop or rating callouts on
 * the city screen, and keeps them current. The constructor finds the widgets, subscribes to the
 * player's and main city's property changes, fills the panel, and registers with UpdateManager so
 * OnUpdate runs every update. Property changes rebuild parts of the panel (UpdatePlayer,
 * RefreshBuff), while OnUpdate refreshes the clock, buff labels and compact guild-war display and
 * runs the button animations. _DisposeInternal unregisters from UpdateManager, destroys the
 * widgets and buff panels, and unsubscribes.
 */
using System.Collections.Generic;
using System;

using JetBrains.Annotations;

using UnityEngine;

using Mineria;
using Mineria.Data;
using Mineria.Network;
using Mineria.GUI;
using Mineria.Utils;

using SH.Model;
using SH.GUI.Control;
using SH.GUI.Dialog;

public sealed partial class CityPanel : DisposableObject, IUpdatable
{
	/// <summary>
	/// A single bit (512) of Player.UserFlag. RequestIncentive ORs it in and
	/// HandleIncentiveResponse clears it again when the server call fails.
	/// </summary>
	private const int UserFlagRequestAppReview = 512;

	private GameObject m_BuffPanel;
	private UILabel m_GuilName;
	private UILabel m_Level;
	private UIPrefabLoader m_Portrait;
	private Player m_Player;
	private List<EventTimerControl> m_BuffItemPanels;
	private UISlider m_LevelProgress;
	private ResourceAnimation m_HonorAnimation;
	private ResourceAnimation m_GemAnimation;
	private UISprite m_PromotionButtonSprite;
	private UITweener m_GiftAnimation;
	private UITweener m_RatingButtonAnimation;
	private UITweener m_FirstBuyerOfferAnimation;
	/// <summary>
	/// The Time.time at which each tween was last restarted. OnUpdate reads these to run a 7-second
	/// cycle where the tween plays and, after 2 seconds, is stopped and its rotation reset.
	/// </summary>
	private float m_GiftAnimationPlayTime;
	private float m_RatingButtonPlayTime;
	private float m_FirstBuyerOfferPlayTime;
	private UILabel m_PromotionMessage;
	private UISprite m_PromotionMessageBG;
	private UILabel m_PromotionMessageFirstBuyerOffer;
	private GameObject m_ResourceContainer;
	private GameObject m_GemContainer;
	private UILocalize m_ResourceLocalize;
	private UILabel m_TextGem;
	private ClockWidget m_ClockWidget;
	private ReportBadge m_ReportBadge;
	private GameObject m_ProfileButton;
	/// <summary>
	/// Set through SetGuildMode. When true and the player's guild homeland is under guild war,
	/// UpdateUserInterface shows the guild region count in place of the points.
	/// </summary>
	private bool m_Compact;

	/// <summary>
	/// 初期化を行います。
	/// </summary>
	/// <param name="player"></param>
	/// <param name="gameObject"></param>
	public CityPanel ( [CanBeNull] Player player, [NotNull] GameObject gameObject )
	{
		m_BuffPanel = gameObject.FindChildByName( "BuffPanel" );
		m_ProfileButton = gameObject.GetChild( "ProfileButton" );

		m_BuffItemPanels = new List<EventTimerControl>();

		// プレイヤー。
		m_Player = player;
		// Subscribing before the Update calls below means any later change to the player re-runs
		// UpdatePlayer or RefreshBuff; _DisposeInternal removes this handler.
		m_Player.PropertyChanged += this.HandlePlayerPropertyChanged;

		// Only the main city present now is subscribed. _DisposeInternal unsubscribes from
		// whatever MainCity is at disposal time.
		if ( m_Player.MainCity != null )
		{
			m_Player.MainCity.PropertyChanged += this.HandleMainCityPropertyChanged;
		}

		// 時計。
		{
			GameObject child = gameObject.FindChildByName( "GemGauge" );
			// The clock and the report badge are created only when the panel shows the current
			// player; otherwise they stay null and OnUpdate and disposal skip them.
			if ( ( child != null ) && ( player == Player.Current ) )
			{
				m_ClockWidget = new ClockWidget( child );
			}
		}

		// レポートバッジ。
		{
			GameObject child = gameObject.FindChildByName( "GuildInfo" );
			if ( ( child != null ) && ( player == Player.Current ) )
			{
				m_ReportBadge = new ReportBadge( child );
			}
		}

		// 立ち絵。
		{
			GameObject child = gameObject.GetChild( "Btn_Profile" );
			if ( child != null )
			{
				child.GetEventListener().onClick = this.OnPortraitClick;

				m_Portrait = child.GetComponent<UIPrefabLoader>();
				m_Portrait.Prefab = player.PortraitPrefab;
			}
		}

		// 昇格ボタン。
		{
			GameObject child = gameObject.GetChild( "PromotionButton", "Btn_Promotion" );
			if ( child != null )
			{
				// The two buttons get different handlers: OnGiftClick opens the shop or referral
				// dialog, OnGiftAnimationClick can also show the current gift package when the
				// shop is disabled.
				child.GetEventListener( "Btn_Promotion" ).onClick = OnGiftClick;
				child.GetEventListener( "Btn_Rating" ).onClick = OnGiftAnimationClick;

				m_PromotionButtonSprite = child.GetChild<UISprite>( "Btn_Rating", "BG" );
				m_GiftAnimation = child.GetChild<UITweener>( "Btn_Promotion", "Rotator" );
				m_PromotionMessage = child.GetChild<UILabel>( "NonameLabel" );
				m_PromotionMessageBG = child.GetChild<UISprite>( "PromotionMessageBG" );
				m_PromotionMessageFirstBuyerOffer = child.GetChild<UILabel>( "LabelMessageFirstBuyerOffer" );
			}
		}

		// 主財産。
		{
			GameObject child = gameObject.GetChild( "MainResource", "ResourceWindow" );
			if ( child != null )
			{
				child.GetEventListener( "Btn_ResourceChange" ).onClick = this.OnResourceChangeClick;

				m_ResourceLocalize = child.GetChild<UILocalize>( "NonameLabel" );
				m_TextGem = child.GetChild<UILabel>( "Text_MainResource" );

				m_ResourceContainer = child.GetChild( "Btn_ResourceChange", "MainResource" );
				m_GemContainer = child.GetChild( "Btn_ResourceChange", "Gem" );
			}
		}

		// プロフィールウィンドウ
		{
			GameObject child = gameObject.GetChild( "ProfileWindow" );
			if ( child != null )
			{
				child.GetEventListener( "Btn_ProfileFunction" ).onClick = OnMenuClick;
			}
		}

		// 名前、レベル、戦闘力バー。
		m_GuilName = gameObject.GetChild<UILabel>( "Name" );
		m_Level = gameObject.GetChild<UILabel>( "ProfileWindow", "Btn_ProfileFunction", "NonameLabel" );
		m_LevelProgress = gameObject.GetChild<UISlider>( "ExpWindow", "ExpGauge" );

		m_RatingButtonAnimation = gameObject.GetChild<UITweener>( "PromotionButton", "Btn_Promotion", "Rotator" );
		if ( m_RatingButtonAnimation != null )
		{
			m_RatingButtonAnimation.GetEventListener().onClick = this.OnRatingAnimationClick;
		}

		m_FirstBuyerOfferAnimation = gameObject.GetChild<UITweener>( "PromotionButton", "Btn_Rating", "Rotator" );
		if ( m_FirstBuyerOfferAnimation != null )
		{
			m_FirstBuyerOfferAnimation.GetEventListener().onClick = OnFirstBuyerOfferClick;
		}

		m_HonorAnimation = gameObject.GetChild<ResourceAnimation>( "MainResource", "ResourceWindow" );
		m_GemAnimation = gameObject.GetChild<ResourceAnimation>( "MainResource", "Btn_Promotion" );

		// Fills the labels, buff row and resource display once before registering, so the panel is
		// complete before the first per-frame OnUpdate.
		this.UpdatePlayer();
		this.UpdateBuff();
		this.UpdateUserInterface();
		this.OnUpdate();

		UpdateManager.RegisterCallback( this );
	}

	/// <summary>
	/// プロフィールボタンを返します。
	/// </summary>
	/// <returns></returns>
	public GameObject GetContent()
	{
		return m_ProfileButton;
	}

	/// <summary>
	/// ギルドモードかどうかを取得します。
	/// </summary>
	/// <returns></returns>
	public bool IsGuildMode()
	{
		return m_Compact;
	}

	/// <summary>
	/// ギルドモードを設定します。
	/// </summary>
	/// <param name="compact"></param>
	public void SetGuildMode( bool compact )
	{
		// A call with the mode already set does nothing, so UpdateUserInterface only re-runs on a
		// real change.
		if ( m_Compact != compact )
		{
			m_Compact = compact;
			this.UpdateUserInterface();
		}
	}

	/// <summary>
	/// 評価を完了したときの処理。
	/// </summary>
	private void OnFiveStarComplete()
	{
		if ( GameSettings2.Current.UseLegacyRatingUI )
		{
			RatingDialog.Show();
		}
		else
		{
			RatingReviewDialog.Show();
		}
	}

	/// <summary>
	/// The legacy UI shows a message naming the reward and grants it on dismissal; the other UI
	/// hands off to GemRewardDialog.
	/// </summary>
	private void OnRatingButtonClick()
	{
		if ( GameSettings2.Current.UseLegacyRatingUI )
		{
			MessageDialog dialog = MessageDialog.CreateMessageWithLabel(
				Localization.Get( "MENU_RATING" ),
				TextHelper.FormatLocalized( "MENU_RATING_INITIAL_FREETIME", new object[] { GameSettings2.Current.WeekdayCount } ),
				"LB_BTN_OK",
				GameSettings2.Current.MaxMessageQueue );

			// Dismissing the dialog, by any route, calls RequestIncentive.
			dialog.AddDismissListener( RequestIncentive );
		}
		else
		{
			GemRewardDialog.Show();
		}
	}

	/// <summary>
	/// 評価報酬を付与して、サーバーへ通知します。
	/// </summary>
	private static void RequestIncentive()
	{
		// The flag and gems are applied before the server answers, so the UI shows the reward at
		// once; HandleIncentiveResponse reverts both on failure.
		Player.Current.UserFlag |= UserFlagRequestAppReview;
		Player.Current.Gem += GameSettings2.Current.MaxMessageQueue;

		ServerRequest<BaseRequest, BaseResponse> request = new GenericRequest().WithRequest( new BaseRequest() );
		ServerRequest<BaseRequest, BaseResponse>.ResponseCallback callback = request.GetDeferredHandler();
		// The response handler is combined with the existing deferred handler, so both run.
		request.SetDeferredHandler( callback + new ServerRequest<BaseRequest, BaseResponse>.ResponseCallback( HandleIncentiveResponse ) );
	}

	/// <summary>
	/// 評価報酬の応答を受け取ったときの処理。
	/// </summary>
	/// <param name="response"></param>
	/// <param name="socket"></param>
	private static void HandleIncentiveResponse( BaseResponse response, ManagedSocket socket )
	{
		if ( BaseResponse.SUCCESS( response ) )
		{
			PersistentNotificationDialog dialog = PersistentNotificationDialog.CreateWithSprite(
				TextHelper.FormatLocalized( "MENU_RATING_COMPLETE_FREETIME", new object[] { GameSettings2.Current.MaxMessageQueue } ),
				"UI_WINDOW_ICON_GEM" );

			dialog.OnDialogClosed += OnCompletedAchievement;
		}
		else
		{
			// This undoes exactly the optimistic change made in RequestIncentive. A duplicated
			// response handler would subtract the gems twice.
			Player.Current.UserFlag &= ~UserFlagRequestAppReview;
			Player.Current.Gem -= GameSettings2.Current.MaxMessageQueue;
		}
	}

	/// <summary>
	/// Called when the success notification closes. It opens RatingDialog only if one is not
	/// already open, so repeated closes do not stack rating dialogs.
	/// </summary>
	private static void OnCompletedAchievement( UIDialog dialog )
	{
		if ( UIDialog.GetFirstDialogOfType( typeof( RatingDialog ) ) == null )
		{
			RatingDialog.Show();
		}
	}

	/// <summary>
	/// 更新処理。
	/// </summary>
	public void OnUpdate()
	{
		// 時計を更新する。
		if ( m_ClockWidget != null )
		{
			m_ClockWidget.RefreshClock();
		}

		// バフ情報を更新する。
		bool flag = true;
		// The &= operator, unlike &&, keeps calling RefreshLabel on later panels after one returns
		// false. A single false result is enough to rebuild the whole buff row.
		for ( int i = 0; i < this.m_BuffItemPanels.Count - 1; i++ )
		{
			flag &= this.m_BuffItemPanels[i].RefreshLabel();
		}
		if ( !flag )
		{
			this.RefreshBuff();
		}

		// Runs every update, so the compact guild-war region count stays current while that
		// display is shown.
		this.UpdateUserInterface();

		// During a tutorial or when there is no current player, none of the three callout buttons
		// is touched, and they keep their last state.
		if ( ( Player.Current != null ) && !Player.Current.Continent.IsTutorial )
		{
			if ( m_RatingButtonAnimation != null )
			{
				bool shouldAnimate = false;

				// NOTE: 良く分からない条件がいくつかある。
				if ( SH.Scene.MainScene.IsCityViewActive() && !( m_Player == null ) & !( Player.Current == null ) && ( m_Player.Id == Player.Current.Id ) && m_Player.IsRatingAvaiable )
				{
					if ( RatingDialog.ShowShakeAnimation )
					{
						// Example: last start at t = 10. Until t = 12 the tween plays; from 12 to
						// 17 it is disabled with its rotation reset; after t = 17 it restarts and
						// the time becomes the new start.
						if ( Time.time > ( m_RatingButtonPlayTime + 7.0f ) )
						{
							m_RatingButtonAnimation.enabled = true;
							m_RatingButtonAnimation.ResetToBeginning();
							m_RatingButtonAnimation.Play( true );

							m_RatingButtonPlayTime = Time.time;
						}
						else if ( Time.time > ( m_RatingButtonPlayTime + 2.0f ) )
						{
							m_RatingButtonAnimation.enabled = false;
							m_RatingButtonAnimation.transform.localRotation = Quaternion.identity;
						}
					}

					shouldAnimate = true;
				}

				// The button is hidden whenever the conditions fail, and shown, still or moving,
				// while they hold.
				m_RatingButtonAnimation.gameObject.SetActive( shouldAnimate );
			}

			if ( m_FirstBuyerOfferAnimation != null )
			{
				bool shouldAnimate = false;

				// NOTE: 良く分からない条件がいくつかある。
				if ( SH.Scene.MainScene.IsCityViewActive() && ( m_Player != null ) && ( m_Player.Continent != null ) && !m_Player.Continent.IsTutorial && ( Player.Current != null ) && ( m_Player.Id == Player.Current.Id ) && !m_Player.IsFirstTimeDealOffered && ( ShopOffers.Current != null ) && ShopOffers.Current.IsFirstBuyerOfferAvailable )
				{
					if ( Time.time > ( m_FirstBuyerOfferPlayTime + 7.0f ) )
					{
						m_FirstBuyerOfferAnimation.enabled = true;
						m_FirstBuyerOfferAnimation.ResetToBeginning();
						m_FirstBuyerOfferAnimation.Play( true );

						m_FirstBuyerOfferPlayTime = Time.time;
					}
					else if ( Time.time > ( m_FirstBuyerOfferPlayTime + 2.0f ) )
					{
						m_FirstBuyerOfferAnimation.enabled = false;
						m_FirstBuyerOfferAnimation.transform.localRotation = Quaternion.identity;
					}

					shouldAnimate = true;
				}

				m_FirstBuyerOfferAnimation.gameObject.SetActive( shouldAnimate );
			}

			if ( ( m_PromotionButtonSprite != null ) && ( m_GiftAnimation != null ) && ( ShopOffers.Current != null ) )
			{
				// ShopOffers.Current is checked for null as for the first-buyer button above.
				bool isNewSaleAvailable = ShopOffers.Current.IsNewSaleAvailable;
				bool isNewGiftAvailable = ShopOffers.Current.IsNewGiftAvailable;
				bool isNewFirstBuyerOfferAvailable = ShopOffers.Current.IsNewFirstBuyerOfferAvailable;

				// Each update first restores the default: plain promotion message shown,
				// first-buyer label hidden, background anchored to the promotion message. A sale
				// message below overrides this.
				m_PromotionMessageFirstBuyerOffer.gameObject.SetActive( false );

				// 昇格メッセージを表示
				m_PromotionMessage.gameObject.SetActive( true );
				m_PromotionMessageBG.SetAnchor( m_PromotionMessage.transform );
				m_PromotionMessageBG.ResetAndUpdateAnchors();

				// Icon precedence: a new gift wins over a first-buyer offer, which wins over a
				// sale. For a sale, a non-empty ActiveSaleIcon prefab is used, else the plain
				// promotion icon.
				if ( isNewGiftAvailable || isNewSaleAvailable || isNewFirstBuyerOfferAvailable )
				{
					m_GiftAnimation.gameObject.SetActive( true );
					if ( isNewGiftAvailable )
					{
						m_GiftAnimation.GetComponent<UISprite>().spriteName = "UI_WINDOW_ICON_GIFT";
						m_GiftAnimation.GetComponent<UIPrefabLoader>().Prefab = null;
					}
					else if ( isNewFirstBuyerOfferAvailable )
					{
						m_GiftAnimation.GetComponent<UISprite>().spriteName = "UI_WINDOW_ICON_FIRST_BUYER_OFFER";
						m_GiftAnimation.GetComponent<UIPrefabLoader>().Prefab = "UI_sprite_first_buyer_offer";
					}
					else
					{
						string icon = ShopOffers.Current.ActiveSaleIcon;
						if ( !( string.IsNullOrEmpty( icon ) ) )
						{
							// いわゆるセールアイコン。
							m_GiftAnimation.GetComponent<UISprite>().spriteName = "UI_WINDOW_ICON_FIRST_BUYER_OFFER";
							m_GiftAnimation.GetComponent<UIPrefabLoader>().Prefab = icon;
						}
						else
						{
							// 昇格ボタン。
							m_GiftAnimation.GetComponent<UISprite>().spriteName = "UI_WINDOW_ICON_PROMOTION";
							m_GiftAnimation.GetComponent<UIPrefabLoader>().Prefab = null;
						}

						// The sale message is only checked in the sale branch. When present it
						// replaces the promotion message and the background is re-anchored to the
						// new label.
						string message = ShopOffers.Current.ActiveSaleMessage;
						if ( !( string.IsNullOrEmpty( message ) ) )
						{
							m_PromotionMessageFirstBuyerOffer.gameObject.SetActive( true );
							m_PromotionMessageFirstBuyerOffer.text = Localization.Get( message );
							m_PromotionMessage.gameObject.SetActive( false );
							m_PromotionMessageBG.SetAnchor( m_PromotionMessageFirstBuyerOffer.transform );
							m_PromotionMessageBG.ResetAndUpdateAnchors();
						}
					}

					m_PromotionButtonSprite.spriteName = "UI_BTN_CALLOUT_1";

					// Same 7-second restart and 2-second stop cycle as the rating button, tracked
					// by its own time field.
					if ( Time.time > ( m_GiftAnimationPlayTime + 7.0f ) )
					{
						m_GiftAnimation.enabled = true;
						m_GiftAnimation.ResetToBeginning();
						m_GiftAnimation.Play( true );

						m_GiftAnimationPlayTime = Time.time;
					}
					else if ( Time.time > ( m_GiftAnimationPlayTime + 2.0f ) )
					{
						m_GiftAnimation.enabled = false;
						m_GiftAnimation.transform.localRotation = Quaternion.identity;
					}
				}
				else
				{
					m_PromotionButtonSprite.spriteName = "UI_BTN_CALLOUT";
					m_GiftAnimation.gameObject.SetActive( false );
				}
			}
		}
	}

	/// <summary>
	/// 破棄処理。
	/// </summary>
	protected override void _DisposeInternal()
	{
		// Unregistering first stops OnUpdate from running on widgets that are about to be
		// destroyed.
		UpdateManager.UnregisterCallback( this );

		ResourceHelper.DestroyAndClear( ref m_ClockWidget );

		ResourceHelper.DestroyAndClear( ref m_ReportBadge );

		this.ClearBuff();

		if ( m_Player != null )
		{
			if ( m_Player.MainCity != null )
			{
				m_Player.MainCity.PropertyChanged -= this.HandleMainCityPropertyChanged;
			}

			m_Player.PropertyChanged -= this.HandlePlayerPropertyChanged;

			m_Player = null;
		}
	}

	/// <summary>
	/// 本拠地のプロパティが変更されたときの処理。
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void HandleMainCityPropertyChanged( [NotNull] object sender, [NotNull] System.ComponentModel.PropertyChangedEventArgs e )
	{
		// Only a Continent change matters, since the continent decides the mode index and so which
		// points, icon and label UpdatePlayer shows.
		PropertyNameCollection names = new PropertyNameCollection( e );

		if ( names.Contains( "Continent" ) )
		{
			this.UpdatePlayer();
		}
	}

	/// <summary>
	/// プレイヤーのプロパティが変更されたときの処理。
	/// </summary>
	/// <param name="sender"></param>
	/// <param name="e"></param>
	private void HandlePlayerPropertyChanged( [NotNull] object sender, [NotNull] System.ComponentModel.PropertyChangedEventArgs e )
	{
		PropertyNameCollection names = new PropertyNameCollection( e );

		// Any of these properties can change the name, level, power bar, points or gems, so all of
		// them re-run the full UpdatePlayer.
		if ( names.Contains( "Title", "Experience", "Level", "Gem", "UserData", "GuildCard", "Homeland" ) )
		{
			this.UpdatePlayer();
		}

		if ( names.Contains( "Buffs", "BuffStartTime", "BuffThreatStartTime" ) )
		{
			this.RefreshBuff();
		}
	}

	/// <summary>
	/// バフ情報を作り直して、ボーナスの更新を要求する。
	/// </summary>
	private void RefreshBuff()
	{
		this.UpdateBuff();

		// The bonus refresh is requested only when the panel shows the current player, compared by
		// Id.
		if ( m_Player.Id == Player.Current.Id )
		{
			Player.Current.StartBonusRefresh( 0 );
		}
	}

	/// <summary>
	/// バフ表示をすべて破棄する。
	/// </summary>
	private void ClearBuff()
	{
		if ( m_BuffItemPanels != null )
		{
			// DestroyAndClear works on a local copy, so the list entry is not nulled; the list is
			// emptied afterwards so UpdateBuff starts from nothing.
			for ( int i = 0; i < m_BuffItemPanels.Count; i++ )
			{
				EventTimerControl panel = m_BuffItemPanels[i];
				ResourceHelper.DestroyAndClear( ref panel );
			}
			m_BuffItemPanels.Clear();
		}
	}

	/// <summary>
	/// バフ情報を更新する。
	/// </summary>
	private void UpdateBuff()
	{
		this.ClearBuff();

		int i, j;

		// Both arrays are resized to the config table length so index i is the item id used with
		// ItemInfo.GetById and the two arrays line up index by index.
		DateTime[] domainAddTime = TimeSeriesHelper.ResizeDateTimeArray( m_Player.Buffs, ConfigTable.Current.Entries.Length );
		DateTime[] startTimeAddTime = TimeSeriesHelper.ResizeDateTimeArray( m_Player.BuffStartTime, ConfigTable.Current.Entries.Length );

		#region グループ1

		// Timed buffs are listed for the current player, or for another player when the viewer's
		// SpyLevel exceeds 9; only expiry times later than server now make a panel.
		if ( ( m_Player == Player.Current ) || ( Player.Current.SpyLevel > 9 ) )
		{
			for ( i = 0; i < domainAddTime.Length; i++ )
			{
				if ( domainAddTime[i] > ServerClock.GetServerNow() )
				{
					ItemInfo buffInfo = ItemInfo.GetById( i );

					if ( buffInfo != null )
					{
						EventTimerControl panel = new EventTimerControl( m_BuffPanel, buffInfo, domainAddTime[i], startTimeAddTime[i] );
						// Countdown timers are shown only on the viewer's own panel, so a spied
						// player's buffs appear without remaining time.
						panel.SetShowTimer( m_Player == Player.Current );
						m_BuffItemPanels.Add( panel );
					}
				}
			}

			// Sorting runs before the current-player entries are inserted, so those fixed entries
			// keep their positions rather than being sorted in.
			m_BuffItemPanels.Sort();
		}

		#endregion
		#region グループ2

		if ( m_Player == Player.Current )
		{
			// 特別枠
			EventTimerControl panel = new EventTimerControl( m_BuffPanel, ( ItemInfo )null, ServerClock.GetServerNow(), ServerClock.GetServerNow() );
			panel.UIObject.GetEventListener().onClick = OnLordBadgeClick;
			this.m_BuffItemPanels.Add( panel );

			// 名声バフ
			if ( !string.IsNullOrEmpty( m_Player.Title ) )
			{
				ItemInfo2 title = DataCatalog.Current.FindTitle( m_Player.Title );
				// A title panel needs a known title, a non-zero tier and an expiration still in
				// the future.
				if ( ( title != null ) && ( title.tier != 0 ) && ( m_Player.TitleExpiration > ServerClock.GetServerNow() ) )
				{
					m_BuffItemPanels.Insert( 0, new EventTimerControl( m_BuffPanel, title, m_Player.TitleExpiration ) );
				}
			}

			// ゴールドとアイテムポイント
			m_BuffItemPanels.Insert( 0, new EventTimerControl( m_BuffPanel, FormationTable.Current.GetCell( 57L, 1L ) ) );
			// Each Insert at 0 pushes earlier entries right, so the final order is cell (56,1),
			// cell (57,1), the title if any, the sorted timed buffs, then the special entry.
			m_BuffItemPanels.Insert( 0, new EventTimerControl( m_BuffPanel, FormationTable.Current.GetCell( 56L, 1L ) ) );
		}

		#endregion

		#region init レイアウト

		for ( j = 0; j < this.m_BuffItemPanels.Count; j++ )
		{
			// Panels sit 88 units apart from x = 0 in list order, e.g. the fourth panel (j = 3) is
			// at x = 264.
			this.m_BuffItemPanels[j].UIObject.transform.localPosition = new Vector3( 88 * j, -1.0f, 0 );
		}

		#endregion
	}

	private int GetCurrentModeIndex()
	{
		// Falls back to mode 0 when the player, main city, continent or its details are missing.
		int value = 0;

		if ( ( m_Player != null ) && ( m_Player.MainCity != null ) )
		{
			Continent continent = m_Player.MainCity.Continent;

			if ( ( continent != null ) && ( continent.Details != null ) )
			{
				value = continent.Details.jpk;
			}
		}
		return value;
	}

	private long GetCurrentPointAmount()
	{
		long value = 0;

		if ( m_Player != null )
		{
			// Mode 0 shows Honor and mode 1 ArenaPoints; any other index leaves the amount at 0.
			switch ( this.GetCurrentModeIndex() )
			{
				case 0:
					value = m_Player.Honor;
					break;
				case 1:
					value = m_Player.ArenaPoints;
					break;
			}
		}
		return value;
	}

	[NotNull]
	private string GetCurrentPointSprite()
	{
		string value = "UI_WINDOW_ICON_HONOR_S";

		if ( m_Player != null )
		{
			switch ( this.GetCurrentModeIndex() )
			{
				case 0:
					value = "UI_WINDOW_ICON_HONOR_S";
					break;
				case 1:
					value = GameSettings2.Current.TermsUrl;
					break;
			}
		}
		return value;
	}

	[NotNull]
	private string GetCurrentPointLabel()
	{
		return BattleReport.GetSideIcon( this.GetCurrentModeIndex() );
	}

	[NotNull]
	private string GetCurrentPointKey()
	{
		string value = "LB_HUD_PROF_DESC_ICON_HONOR";

		if ( m_Player != null )
		{
			switch ( this.GetCurrentModeIndex() )
			{
				case 0:
					value = "LB_HUD_PROF_DESC_ICON_HONOR";
					break;
				case 1:
					value = "LB_HUD_PROF_DESC_ICON_AP";
					break;
			}
		}
		return value;
	}

	/// <summary>
	/// 財産を更新する。
	/// </summary>
	private void UpdateResource()
	{
		if ( m_ResourceContainer )
		{
			m_ResourceContainer.GetComponent<UISprite>().spriteName = this.GetCurrentPointSprite();
		}

		// The key is only reassigned when it differs, and OnLocalize is sent only to an object
		// active in the hierarchy, so the text is reloaded just when needed.
		if ( m_ResourceLocalize && ( m_ResourceLocalize.key != this.GetCurrentPointLabel() ) )
		{
			m_ResourceLocalize.key = this.GetCurrentPointLabel();
			if ( m_ResourceLocalize.gameObject.activeInHierarchy )
			{
				m_ResourceLocalize.gameObject.SendMessage( "OnLocalize" );
			}
		}
	}

	/// <summary>
	/// プレイヤー情報を更新する。
	/// </summary>
	private void UpdatePlayer()
	{
		m_GuilName.text = m_Player.Name;
		m_Level.text = m_Player.Level.ToString();
		if ( m_Portrait != null )
		{
			m_Portrait.Prefab = m_Player.PortraitPrefab;
		}

		if ( m_LevelProgress != null )
		{
			// Example: Power 1500, CurrentLevelPower 1000, NextLevelPower 2000 gives 500 of 1000,
			// a bar value of 0.5 and the text "500/1000".
			long powerRange = m_Player.Power - m_Player.CurrentLevelPower;
			long powerMax = m_Player.NextLevelPower - m_Player.CurrentLevelPower;

			if ( powerMax > 0 )
			{
				m_LevelProgress.value = ( ( float )( powerRange ) / ( float )( powerMax ) );
				m_LevelProgress.GetChild<UILabel>( "TextLabel" ).text = string.Format( "{0}/{1}", powerRange, powerMax );
			}
			else
			{
				m_LevelProgress.value = 1.0f;
				m_LevelProgress.GetChild<UILabel>( "TextLabel" ).text = string.Format( "{0}(MAX)", m_Player.Power );
			}
		}

		// Points are animated only while the points container is visible, i.e. not in the
		// guild-war display.
		if ( ( m_HonorAnimation != null ) && ( m_ResourceContainer != null ) && m_ResourceContainer.activeSelf )
		{
			m_HonorAnimation.UpdateResource( this.GetCurrentPointAmount(), this.GetCurrentPointAmount(), 0.5f );
		}

		if ( m_GemAnimation != null )
		{
			m_GemAnimation.UpdateResource( m_Player.Gem, m_Player.Gem, 0.5f );
		}

		this.UpdateResource();
	}

	/// <summary>
	/// ユーザインターフェイスを更新して、関連するコンポーネントを表示する。
	/// </summary>
	private void UpdateUserInterface()
	{
		if ( m_GemContainer != null )
		{
			// The guild-war display needs compact mode, a current guild and its homeland under
			// guild war; otherwise the points display is used.
			if ( m_Compact && ( m_Player.CurrentGuild != null ) && m_Player.CurrentGuild.Homeland.IsUnderGuildWar )
			{
				// The containers are swapped and the label key changed only on entering this
				// state, while the count text below is rewritten on every call.
				if ( !m_GemContainer.activeSelf )
				{
					m_ResourceContainer.SetActive( false );
					m_GemContainer.SetActive( true );

					m_ResourceLocalize.key = "LB_WINDOW_GUILD_WAR";
					if ( m_ResourceLocalize.gameObject.activeInHierarchy )
					{
						m_ResourceLocalize.SendMessage( "OnLocalize" );
					}
				}

				m_TextGem.text = string.Format( "{0}/{1}", m_Player.CurrentGuild.GuildRegionCount, m_Player.CurrentGuild.GuildRegionCap );
			}
			else
			{
				// The points text and icon are set only when switching back from the guild-war
				// display, not on every call.
				if ( !m_ResourceContainer.activeSelf )
				{
					m_ResourceContainer.SetActive( true );
					m_GemContainer.SetActive( false );

					m_TextGem.text = this.GetCurrentPointAmount().ToString( "N0" );

					this.UpdateResource();
				}
			}
		}
	}

	#region static

	/// <summary>
	/// カード表示の名前、レベル、戦闘力を更新する。
	/// </summary>
	/// <param name="gameObj"></param>
	/// <param name="name"></param>
	/// <param name="level"></param>
	/// <param name="power"></param>
	public static void UpdateCardView( GameObject gameObj, string name, string level, float power )
	{
		// Each part is optional: a null name or level, or a negative power, leaves that widget
		// unchanged, and a missing child is skipped.
		if ( gameObj != null )
		{
			// 記載
			if ( name != null )
			{
				UILabel nameLabel = gameObj.FindChildComponentByName<UILabel>( "NonameLabel" );
				if ( nameLabel != null )
				{
					nameLabel.text = name;
				}
			}

			// レベル
			if ( level != null )
			{
				UILabel levelLabel = gameObj.FindChildComponentByName<UILabel>( "Text_MainResource" );
				if ( levelLabel != null )
				{
					levelLabel.text = level;
				}
			}

			// 戦闘力
			if ( power >= 0 )
			{
				UISlider powerBar = gameObj.GetComponent<UISlider>();
				if ( powerBar != null )
				{
					// Power is used as a fraction, so 1.4 shows a full bar and 0.25 a quarter bar.
					powerBar.value = Mathf.Clamp01( power );
				}
			}
		}
	}

	/// <summary>
	/// ギフトボタンがクリックされたときの処理。
	/// </summary>
	/// <param name="obj"></param>
	private static void OnGiftClick( GameObject obj )
	{
		// With the shop disabled the referral dialog opens in its place.
		if ( Player.Current.ShopDisabled )
		{
			ReferralDialog.Create( ( IHostingDialog )null );
		}
		else
		{
			ShopDialog.Show();
		}
	}

	/// <summary>
	/// 昇格ボタンがクリックされたときの処理。
	/// </summary>
	/// <param name="obj"></param>
	private static void OnGiftAnimationClick( [NotNull] GameObject obj )
	{
		// With the shop disabled, a new gift with a non-null package opens that package; anything
		// else falls back to the referral dialog.
		if ( Player.Current.ShopDisabled )
		{
			ShopOffer package = ShopOffers.Current.CurrentGift;
			if ( ShopOffers.Current.IsNewGiftAvailable && ( package != null ) )
			{
				ItemPackageDialog.Show( package );
			}
			else
			{
				ReferralDialog.Create( ( IHostingDialog )null );
			}
		}
		else
		{
			ShopDialog.Show();
		}
	}

	/// <summary>
	/// プロフィール機能ボタンがクリックされたときの処理。
	/// </summary>
	/// <param name="obj"></param>
	private static void OnMenuClick( [NotNull] GameObject obj )
	{
		MessageDialog4.Create( Localization.Get( "LB_HUD_PROF_MENU_TITLE" ), Localization.Get( "LB_HUD_PROF_MENU_DESC" ) );
	}

	/// <summary>
	/// 初回購入特典ボタンがクリックされたときの処理。
	/// </summary>
	/// <param name="obj"></param>
	private static void OnFirstBuyerOfferClick( [NotNull] GameObject obj )
	{
		FirstTimeDealDialog.Create();
	}

	/// <summary>
	/// The portrait opens the lord's profile.
	/// </summary>
	private void OnPortraitClick( [NotNull] GameObject obj )
	{
		MainMenuDialog.OpenFor( ( IHostingDialog )FullScreenDialog.ShowBlue(), m_Player );
	}

	/// <summary>
	/// The main resource window explains the points of the current mode.
	/// </summary>
	private void OnResourceChangeClick( [NotNull] GameObject obj )
	{
		// The title and text both follow the mode index, so mode 0 explains Honor and mode 1 uses
		// the AP description key.
		MessageDialog4.Create( Localization.Get( this.GetCurrentPointLabel() ), Localization.Get( this.GetCurrentPointKey() ) );
	}

	private void OnRatingAnimationClick( [NotNull] GameObject obj )
	{
		this.OnRatingButtonClick();
	}

	/// <summary>
	/// 特別枠がクリックされたときの処理。
	/// </summary>
	/// <param name="obj"></param>
	private static void OnLordBadgeClick( [NotNull] GameObject obj )
	{
		LordBadgeDialog.ShowLordDialog( ( IHostingDialog )FullScreenDialog.ShowBlue(), null, ItemActionDialog2.ItemSource.Resource );
	}
	#endregion

}
