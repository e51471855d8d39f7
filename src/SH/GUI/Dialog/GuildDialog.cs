/*
 * Runs the full-screen guild panel inside a hosting dialog: a navigation bar of tiles at the top
 * and one content control below it that is swapped as tiles are chosen. The tiles depend on which
 * case applies: the player has no guild (null guild), the guild is the player's own, or it belongs
 * to someone else. Choosing a tile runs that tile's action, which either builds a new content
 * control through _SetAndShowUI or pushes a deeper level of tiles, which the back key pops again.
 * Property-change subscriptions keep badge counts current, and a once-per-second update callback
 * refreshes the war or arena countdown label. The static Show overloads find or create a host,
 * build the dialog through CreateDialog with the guild and start page, then hand it to the host.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using UnityEngine;
using Mineria.Utils;
using Mineria.Data;
using Mineria.Network;
using Mineria.GUI;
using SH;
using SH.Model;
using SH.GUI;
using SH.GUI.Dialog;

namespace SH.GUI.Dialog
{
	/// <summary>
	/// 公会信息页面.
	/// </summary>
	public class GuildDialog : UIDialog, IHostedDialog, IHostedDialogBackAction, IUpdatable, IDisposable
	{
		/// <summary>
		/// Tile data plus the action that _InvokeCurrentPage runs when the tile is chosen; every
		/// tile pushed by this class is a MenuItem.
		/// </summary>
		private sealed class MenuItem : TileInfo
		{
			public Action action;
		}
		
		/// <summary>
		/// Resource name given to CreateDialog, both when the panel is first shown and when GoBack
		/// rebuilds it.
		/// </summary>
		private const string resourceURL = "GuildDialog";
		
		/// <summary>
		/// Container under which every content control is created and to whose edges _SetAndShowUI
		/// anchors it.
		/// </summary>
		private GameObject _changeControlGrid;
		/// <summary>
		/// The single content control on screen; _SetAndShowUI destroys the previous one before
		/// storing a new one.
		/// </summary>
		private UIControl _currentControl;
		/// <summary>
		/// The navigation bar itself, not a page; its stack depth decides whether OnBack pops a
		/// level or lets the host go back.
		/// </summary>
		private NavigationBar _currentPage;
		/// <summary>
		/// Set in OnRemoved when the no-guild tiles were on screen as another dialog covered this
		/// one; GoBack reads it to rebuild the panel if the player has since joined a guild.
		/// </summary>
		private bool _guildLeft = false;
		
		/// <summary>
		/// 公会数据。
		/// </summary>
		private Guild _data;

		/// <summary>
		/// 构建「公会详细信息」对话框。
		/// </summary>
		public GuildDialog() : base() {}

		/// <summary>
		/// 获取公会数据.
		/// </summary>
		public Guild Data
		{
			get
			{
				return _data;
			}
		}

		/// <summary>
		/// 响应物理返回按键.
		/// </summary>
		/// <returns>true表示可以继续backaction，false表示已经消耗了事件，无需再进一步响应</returns>
		public bool OnBack(IHostingDialog dialog)
		{
			// Defaults to letting the host handle the back key.
			bool isBack = true;

			// A depth above 1 means a sub-level from _OnInviteClicked, _OnTransferClicked or
			// _OnApplicantsClicked is showing; popping it consumes the key press instead of
			// closing the dialog.
			if (_currentPage.GetDepth() > 1)
			{
				_currentPage.Pop();
				isBack = false;
			}

			return isBack;
		}
		
		/// <summary>
		/// Called when host dialog (or a previous hostee, attempting to look through proper host dialog) removes this dialog from
		/// its host list.
		/// </summary>
		public void OnRemoved(IHostingDialog host, IHostedDialog nextDialog)
		{
			// A non-null next dialog means this one is only being covered, so it is hidden and
			// kept for GoBack; with no next dialog it is torn down.
			if (nextDialog != null)
			{
				// True only when this dialog was built with no guild and the player still has
				// none, e.g. a guildless player opens a search result that covers this panel.
				this._guildLeft = Player.Current.GuildInfo == null && _data == null;
				
				this.DialogObject.SetActive(false);
			}
			else
			{
				Dispose();
			}
		}

		/// <summary>
		/// Gets the dialog instance.
		/// </summary>
		/// <value>The dialog instance.</value>
		public UIDialog Dialog
		{
			get
			{
				return this;
			}
		}
		
		public IHostedDialogBackAction BackAction
		{
			get
			{
				return this;
			}
		}
		
		/// <summary>
		/// killMe set to true keeps the callback registered; the three branches follow the same
		/// priority as the tile choice in _InitializeDialog: scheduled war, then arena signup, then
		/// arena faction selection.
		/// </summary>
		public void OnUpdate()
		{
			UILabel label;
			bool killMe = false;
			
			if (!IsDisposed && _data != null && _currentPage != null)
			{
				var mainCity = _data.CurrentContinent;
				
				if (mainCity.Details != null && mainCity.Details.IsScheduledAhead(_data.Faction))
				{
					var newPage = _currentPage.FindButton("war");
					
					if (newPage != null)
					{
						label = newPage.UIObject.GetChild<UILabel>("time");
						
						if (label != null)
						{
							// While cooling down, the remaining time is shown in blue; otherwise,
							// if still within the cooldown, the elapsed time is shown in red.
							if (mainCity.Details.IsCoolingDown(_data.Faction))
							{
								label.color = GameViewHelper.GetBlueColor();
								label.text = TextHelper.FormatSeconds((float)mainCity.Details.GetRemainingCooldown(_data.Faction));
							}
							else if (mainCity.Details.IsWithinCooldown(_data.Faction))
							{
								label.color = Color.red;
								label.text = TextHelper.FormatSeconds((float)mainCity.Details.GetElapsedCooldown(_data.Faction));
							}
						}
					}

					// Stays registered even if the tile or label was not found, as long as the war
					// schedule still applies.
					killMe = true;
				}
				else if (_data.IsArenaSignupEnabled == true)
				{
					var newPage = _currentPage.FindButton("arena_signup");
					
					if (newPage != null)
					{
						label = newPage.UIObject.GetChild<UILabel>("time");
						
						if (label != null)
						{
							// A positive signup time counts down in blue; zero or below shows the
							// localized "Over" in pale yellow.
							if (_data.ArenaSignupTime > 0)
							{
								label.color = GameViewHelper.GetBlueColor();
								label.text = TextHelper.FormatSeconds(_data.ArenaSignupTime);
							}
							else
							{
								label.color = GameViewHelper.GetPaleYellowColor();
								label.text = Localization.Get("Over");
							}
						}
					}

					killMe = true;
				}
				else if (_data.IsArenaFactionSelectionEnabled == true)
				{
					var newPage = _currentPage.FindButton("arena_faction");
					
					if (newPage != null)
					{
						label = newPage.UIObject.GetChild<UILabel>("time");
						
						if (label != null)
						{
							// Same display rule as the signup countdown, using the faction
							// selection time.
							if (_data.ArenaFactionSelectionTime > 0)
							{
								label.color = GameViewHelper.GetBlueColor();
								label.text = TextHelper.FormatSeconds(_data.ArenaFactionSelectionTime);
							}
							else
							{
								label.color = GameViewHelper.GetPaleYellowColor();
								label.text = Localization.Get("Over");
							}
						}
					}
					
					killMe = true;
				}
			}
			
			// Unregisters once the dialog is disposed, has no guild data or bar, or no countdown
			// case applies any more.
			if (!killMe)
			{
				UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
			}
		}
		
		/// <summary>
		/// Shows this dialog again when the dialog covering it closes, and returns the dialog the
		/// host should treat as current.
		/// </summary>
		public IHostedDialog GoBack(IHostingDialog sourceDialog, IHostedDialog closingDialog)
		{
			IHostedDialog nextDialog = this;
			
			DialogObject.SetActive(true);
			
			// 恢复标题
			_host.Title = Localization.Get("Guild");
			
			// The no-guild tiles were on screen and the player now has a guild, so the panel is
			// replaced by a fresh one for the player's current guild.
			if (_guildLeft && Player.Current.GuildInfo != null)
			{
				// The host reference is kept before closing so the replacement is created in the
				// same host.
				IHostingDialog parentDialog = _host;
				
				CloseDialog();
				
				// The replacement is returned as the next dialog so the host tracks it instead of
				// the closed one.
				nextDialog = CreateDialog<GuildDialog>(parentDialog, resourceURL, Player.Current.CurrentGuild, null);
			}

			return nextDialog;
		}
		
		/// <summary>
		/// Return the type of the dialog. This is used for identifying an instance of a dialog in a hierarchy of others.
		/// </summary>
		/// <value>The type of the dialog.</value>
		public Type DialogType
		{
			get
			{
				// Returns the runtime type of the instance, so a subclass reports its own type.
				return base.GetType();
			}
		}
		
		/// <summary>
		/// Initializes the dialog, because the dialog can be used for both your guild and another one.
		/// </summary>
		protected void _InitializeDialog(Guild guild, string pageName)
		{
			// 恢复标题
			_host.Title = Localization.Get("Guild");
			// A null guild selects the no-guild tile set below; otherwise IsSameGuild chooses
			// between the own-guild and other-guild sets.
			_data = guild;
			
			_currentControl = null;
			// Content controls from every tile action are created under this child.
			_changeControlGrid = DialogObject.GetChild("info/clients");
			
			_currentPage = new NavigationBar(DialogObject.GetChild("pagers", "pages"));
			// Every tile activation, including those triggered by SelectPage, goes through
			// _InvokeCurrentPage.
			_currentPage.AddSelectionHandler(_InvokeCurrentPage);
			
			// Without a guild the tiles reuse the keys "info", "members" and "edit_premissions"
			// but run the join, search and create actions, so SelectPage keys mean something
			// different in this case.
			if (guild == null)
			{
				// Only player events are watched here, since there is no guild object to subscribe
				// to.
				Player.Current.PropertyChanged += _PlayerProfile_PropertyChanged;

				_currentPage.Push
				(
					null,
					new TileInfo[]
					{
						new MenuItem
						{
							Key                   = "info",
							OptionalString                  = Localization.Get("Info"),
							IconName         = "guild_gift-box",
							Optional2DVector = new Vector2(60f, 64f),
							Optional2DLimit             = 0,
							action                 = _OnGuildRequiredClicked
						},
						new MenuItem
						{
							Key                   = "members",
							OptionalString                  = Localization.Get("Members"),
							IconName         = "guild_members",
							Optional2DVector = new Vector2(64f, 64f),
							Optional2DLimit             = 0,
							action                 = _OnSearchClicked
						},
						new MenuItem
						{
							Key                   = "edit_premissions",
							OptionalString                  = Localization.Get("Permissions"),
							IconName         = "guild_info",
							Optional2DVector = new Vector2(56f, 64f),
							Optional2DLimit             = 0,
							action                 = _OnCreateClicked
						},
						new MenuItem
						{
							Key                   = "invite_player",
							OptionalString                  = Localization.Get("Invite"),
							IconName         = "guild_invite-player",
							Optional2DVector = new Vector2(64f, 48f),
							Optional2DLimit             = Player.Current.InviteCount,
							HighlightCount         = true,
							action                 = _OnInviteClicked
						}
					}
				);
				
				// Builds the GuildRequiredPanel as the first content.
				SelectPage("info");
			}
			else if (Player.Current.IsSameGuild(_data) == true)
			{
				// Both subscriptions are removed in _DestroyDialog, the guild one only when _data
				// is set.
				Player.Current.PropertyChanged += _PlayerProfile_PropertyChanged;
				_data.PropertyChanged += _Data_PropertyChanged;

				List<MenuItem> pages = new List<MenuItem>();
				
				pages.Add(new MenuItem
				{
					Key                   = "info",
					OptionalString                  = Localization.Get("Info"),
					IconName         = "guild_info",
					Optional2DVector = new Vector2(56f, 64f),
					Optional2DLimit             = 0,
					action                 = _OnInfoClicked
				});


				// At most one countdown tile is added, chosen in the same order OnUpdate checks.
				var continent = _data.CurrentContinent;
				
				if (continent.Details != null)
				{
					if (continent.Details.IsScheduledAhead(_data.Faction) == true)
					{
						pages.Add(new MenuItem
						{
							Key                   = "war",
							OptionalString                  = Localization.Get("Guild War"),
							IconName         = "guildwar_page",
							Optional2DVector = new Vector2(64f, 75f),
							GroupSpriteName        = "check-button_on",
							Optional2DLimit             = 0,
							action                 = _OnWarClicked
						});
						
						// 皇权争夺期,该标签需要实时刷新.
						UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
					}
					else if (_data.IsArenaSignupEnabled == true)
					{
						var page = new MenuItem
						{
							Key                   = "arena_signup",
							OptionalString                  = Localization.Get("Arena Signup"),
							IconName         = "guildwar_page",
							Optional2DVector = new Vector2(64f, 75f),
							Optional2DLimit             = 0,
							action                 = _OnArenaSignupClicked
						};

						// The check-mark sprite is shown only once the guild has signed up; the
						// war and faction tiles always carry it.
						if (_data.IsArenaSignedUp == true)
						{
							page.GroupSpriteName  = "check-button_on";
						}

						pages.Add(page);
						
						// 皇权争夺期,该标签需要实时刷新.
						UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
					}
					else if (_data.IsArenaFactionSelectionEnabled == true)
					{
						pages.Add(new MenuItem
						{
							Key                   = "arena_faction",
							OptionalString                  = Localization.Get("Guild War"),
							IconName         = "guildwar_page",
							Optional2DVector = new Vector2(64f, 75f),
							GroupSpriteName        = "check-button_on",
							Optional2DLimit             = 0,
							action                 = _OnArenaFactionClicked
						});
						
						// 皇权争夺期,该标签需要实时刷新.
						UpdateManager.RegisterCallback(this, UpdateManager.UpdateStage.Second);
					}
				}
				
				// The capital tile appears only while the homeland is under guild war.
				if (_data.Homeland.IsUnderGuildWar == true)
				{
					pages.Add(new MenuItem
					{
						Key                   = "transfer",
						OptionalString                  = Localization.Get("Capital"),
						IconName         = "guild_capital-city",
						Optional2DVector = new Vector2(64f, 64f),
						Optional2DLimit             = 0,
						action                 = _OnTransferClicked
					});
				}
				
				pages.Add(new MenuItem
				{
					Key                   = "manage_guild",
					OptionalString                  = Localization.Get("Dec.Station"),
					IconName         = "guild_manage-city",
					Optional2DVector = new Vector2(64f, 64f),
					Optional2DLimit             = 0,
					action                 = _OnManagementClicked
				});
				
				pages.Add(new MenuItem
				{
					Key                   = "members",
					OptionalString                  = Localization.Get("Members"),
					IconName         = "guildwar_page",
					Optional2DVector = new Vector2(64f, 76f),
					Optional2DLimit             = 0,
					action                 = _OnMemberClicked
				});
			
				// The gift tile is left out when a game setting disables guild gifts; its badge is
				// kept current by _PlayerProfile_PropertyChanged.
				if (GameSettings2.Current.GuildGiftDisabled == false)
				{
					pages.Add(new MenuItem
					{
						Key                   = "gift",
						OptionalString                  = Localization.Get("Guild Gift"),
						IconName         = "guild_gift-box",
						Optional2DVector = new Vector2(60f, 64f),
						Optional2DLimit             = Player.Current.GiftCount,
						action                 = _OnGiftClicked
					});
				}
				
				// Badge shows the applicant count and is highlighted; _Data_PropertyChanged
				// updates it.
				pages.Add(new MenuItem
				{
					Key                   = "applicants",
					OptionalString                  = Localization.Get("Applicants"),
					IconName         = "guild_invite-player",
					Optional2DVector = new Vector2(64f, 48f),
					Optional2DLimit             = _data.ApplicantCount,
					HighlightCount         = true,
					action                 = _OnApplicantsClicked
				});
				
				pages.Add(new MenuItem
				{
					Key                   = "invites",
					OptionalString                  = Localization.Get("Invites"),
					IconName         = "guild_invitations",
					Optional2DVector = new Vector2(64f, 64f),
					Optional2DLimit             = 0,
					action                 = _OnRankingClicked
				});
				
				pages.Add(new MenuItem
				{
					Key                   = "records",
					OptionalString                  = Localization.Get("Records"),
					IconName         = "guild_records",
					Optional2DVector = new Vector2(66, 68),
					Optional2DLimit             = 0,
					action                 = _OnRecordsClicked
				});
			
				// All own-guild tiles form the root level of the bar.
				_currentPage.Push(null, pages.ToArray());
				
				SelectPage("info");

				// Fills the countdown label at once instead of waiting for the first per-second
				// tick; with no countdown case it just unregisters.
				OnUpdate();
			}
			else
			{
				// Another player's guild gets only the read-only info, members and ranking tiles,
				// with no events watched.
				_currentPage.Push
				(
					null,
					new TileInfo[]
					{
						new MenuItem
						{
							Key                   = "info",
							OptionalString                  = Localization.Get("Info"),
							IconName         = "guild_info",
							Optional2DVector = new Vector2(56f, 64f),
							Optional2DLimit             = 0,
							action                 = _OnInfoClicked
						},
						new MenuItem
						{
							Key                   = "members",
							OptionalString                  = Localization.Get("Members"),
							IconName         = "guildwar_page",
							Optional2DVector = new Vector2(64f, 76f),
							Optional2DLimit             = 0,
							action                 = _OnMemberClicked
						},
						new MenuItem
						{
							Key                   = "invites",
							OptionalString                  = Localization.Get("Invites"),
							IconName         = "guild_invitations",
							Optional2DVector = new Vector2(64f, 64f),
							Optional2DLimit             = 0,
							action                 = _OnRankingClicked
						}
					}
				);
				
				SelectPage("info");
			}

			// Requires _host to already be set, since the position is taken from its view rect.
			_UpdateLayout();

			// Asks the server for fresh data on this guild by Id; Unity_GetGuildInfoCompleted
			// copies a successful reply into the same _data object.
			if (_data != null)
			{
				new RequestSender2()
					.WithRequest(new ProfileUpdateRequest{ Build = _data.Id })
					.SetDeferredHandler(Unity_GetGuildInfoCompleted);
			}
			
			// A requested page is activated after "info" has already been built, so its content
			// replaces the info content.
			if (String.IsNullOrEmpty(pageName) == false)
			{
				_currentPage.ActivateByKey(pageName);
			}
		}

		void _Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a change to ApplicantCount is handled.
			var propertyNames = new PropertyNameCollection(e);
			
			if (propertyNames.Contains("ApplicantCount") == true) // 属性改变了
			{
				// Updates the root "applicants" badge and, if the applicants sub-level is pushed,
				// its "manage_members" badge too.
				var page = _currentPage.FindItem("applicants");
				
				if (page != null)
				{
					// 更新通知数
					page.Optional2DLimit = _data.ApplicantCount;
					_currentPage.UpdateItem(page);
				}
				
				page = _currentPage.FindItem("manage_members");
				
				if (page != null)
				{
					// 更新通知数
					page.Optional2DLimit = _data.ApplicantCount;
					_currentPage.UpdateItem(page);
				}
			}
		}

		void _PlayerProfile_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			var propertyNames = new PropertyNameCollection(e);

			// With no guild, only the invite count matters; it feeds the root "invite_player"
			// badge and the "invites" tile of the sub-level pushed by _OnInviteClicked.
			if (_data == null)
			{
				if (propertyNames.Contains("InviteCount") == true)
				{
					var page = _currentPage.FindItem("invite_player");
					
					if (page != null)
					{
						page.Optional2DLimit = Player.Current.InviteCount;
						_currentPage.UpdateItem(page);
					}
					
					page = _currentPage.FindItem("invites");
					
					if (page != null)
					{
						page.Optional2DLimit = Player.Current.InviteCount;
						_currentPage.UpdateItem(page);
					}
				}

				// Returns early so gift changes are ignored when there is no guild, where no gift
				// tile exists.
				return;
			}

			// Gift count only has a tile when guild gifts are enabled; FindItem returning null
			// covers the other case.
			if (propertyNames.Contains("GiftCount") == true)
			{
				var page = _currentPage.FindItem("gift");
				
				if (page != null)
				{
					page.Optional2DLimit = Player.Current.GiftCount;
					_currentPage.UpdateItem(page);
				}
			}
		}

		/// <summary>
		/// 选择页面.
		/// </summary>
		public void SelectPage(string pageName)
		{
			// Activating a key fires the bar's selection handler, so the matching tile's action
			// runs and builds its content.
			_currentPage.ActivateByKey(pageName);
		}
		
		/// <summary>
		/// 显示玩家的公共档案
		/// </summary>
		public void ShowPlayerPublicProfile(Player player)
		{
			// Opens the profile in this dialog's host, so back returns here.
			LordProfileDialog.ShowInHostForPlayer(_host, player);
		}

		/// <summary>
		/// 显示玩家的公共档案
		/// </summary>
		public void ShowPlayerPublicProfile(GuildMember gm)
		{
			LordProfileDialog.ShowInHostForLord(_host, LordInfo.FromGuildMember(gm));
		}
		
		/// <summary>
		/// 显示联盟档案
		/// </summary>
		public void ShowGuildPublicProfile(Guild guild)
		{
			// Opens the given guild as a new panel in the same host, stacked on this one.
			Show(_host, guild);
		}
		
		/// <summary>
		/// 重新打开这个dialog
		/// </summary>
		public GuildDialog ReopenDialog()
		{
			// The host is kept before closing so the new panel opens in it; the new panel shows
			// Player.Current.CurrentGuild, not necessarily _data.
			IHostingDialog parentDialog = _host;
			
			CloseDialog();
			
			return Show(parentDialog);
		}
		
		/// <summary>
		/// Called when destroying the dialog.
		/// </summary>
		/// <remarks>
		/// You should override this method to release any resources your dialog uses, but you should not destroy, reset to null, or destroy any UI objects during this call.
		/// You should always call your base class version of this method from any derrived implementation of this abstract method.
		/// </remarks>
		override protected void _DestroyDialog()
		{
			// Unregisters unconditionally, since only some paths through _InitializeDialog
			// registered the callback.
			UpdateManager.UnregisterCallback(this, UpdateManager.UpdateStage.Second);
			
			// 注销事件注册.
			Player.Current.PropertyChanged -= _PlayerProfile_PropertyChanged;
			
			if (_data != null)
			{
				_data.PropertyChanged -= _Data_PropertyChanged;
			}
			
			
			// The content control and the bar are destroyed here before the base teardown runs.
			ResourceHelper.DestroyAndClear(ref _currentControl);
			ResourceHelper.DestroyAndClear(ref _currentPage);
			
			base._DestroyDialog();
		}

		/// <summary>
		/// 更新UI布局(因为占据了全屏幕,因此Dialog的大小取决全屏大小,当分辨率发生变化时,需要更新布局).
		/// </summary>
		private void _UpdateLayout()
		{
			// Puts the bar 58 units below the top edge of the host view: with a view height of
			// 640, y = 640 / 2 - 58 = 262.
			_currentPage.GetRootObject().transform.localPosition = new Vector3(
				0f,
				_host.ViewRect.height / 2f - 58f,
				0f
			);
		}

		/// <summary>
		/// 设置当前所显示的页面.
		/// </summary>
		private void _SetAndShowUI(UIControl control)
		{
			// The previous content is destroyed first, so at most one content control exists;
			// passing null leaves the area empty.
			ResourceHelper.DestroyAndClear(ref _currentControl);

			_currentControl = control;

			if (_currentControl != null)
			{
				var widget = _currentControl.UIObject.GetComponent<UIWidget>();

				if (widget != null)
				{
					// All four edges target the container so the control resizes with it.
					widget.bottomAnchor.target = _changeControlGrid.transform;
					widget.leftAnchor.target = _changeControlGrid.transform;
					widget.rightAnchor.target = _changeControlGrid.transform;
					widget.topAnchor.target = _changeControlGrid.transform;
					
					// Relative 0 for bottom and left and 1 for right and top, each with offset 0,
					// stretch the control to fill the container exactly.
					widget.bottomAnchor.Set(0f, 0f);
					widget.leftAnchor.Set(0f, 0f);
					widget.rightAnchor.Set(1f, 0f);
					widget.topAnchor.Set(1f, 0f);
				}
				
				// Lets the host place the control's panels at a suitable draw depth before the
				// anchors are reset.
				_host.Dialog.AdjustPanelDepth(_currentControl.UIObject);
				WidgetLayoutHelper.ResetAnchors(_currentControl.UIObject);
			}
		}

		private void _InvokeCurrentPage(NavigationBar navigationBar, TileInfo dataActivated, bool activeState)
		{
			// The activeState argument is not used; the cast relies on every tile pushed by this
			// class being a MenuItem.
			MenuItem info = dataActivated as MenuItem;
			
			info.action.Invoke();
		}
		
		/// <summary>
		/// 加载公会信息，然后显示。
		/// </summary>
		public static void LoadAndShow(string url)
		{
			LoadAndShow(url, null);
		}
		
		/// <summary>
		/// 加载公会信息，让某个something使用，然后显示。
		/// </summary>
		public static void LoadAndShow(string url, DisposableObject forUse)
		{
			// A blocking dialog stays up until the reply arrives.
			var session = BlockingDialog.CreateBlockingDialog();
			
			new RequestSender2()
				.WithRequest(new ProfileUpdateRequest{ Build = url })
				.SetDeferredHandler
				(
					(response, socket) =>
					{
						// The blocking dialog and the optional caller object are both disposed
						// before the panel is shown.
						session.Dispose();

						if (forUse != null)
						{
							forUse.Dispose();
						}

						// 会自己在里面判断的。所以，这个可以传过去。
						Show(null, response.Troops);
					}
				);
		}

		/// <summary>
		/// 打开一个公会主面板，显示自己的公会。
		/// </summary>
		public static GuildDialog Show(IHostingDialog host)
		{
			// Uses the player's current guild; if that is null, the no-guild tiles are shown.
			return Show(host, Player.Current.CurrentGuild, null);
		}
		
		#region 静态方法
		/// <summary>
		/// 打开一个公会主面板，显示自己的公会。
		/// 此方法会创建新的FullScreenDialog来当作host。
		/// </summary>
		public static GuildDialog Show(Guild guildData)
		{
			// Always creates a new red full-screen background as host, even if one already exists.
			FullScreenDialog backgroundDialog = FullScreenDialog.ShowRed();
			
			return Show(backgroundDialog, guildData);
		}

		/// <summary>
		/// 打开一个公会主面板，显示其他人的公会。
		/// </summary>
		public static GuildDialog Show(IHostingDialog host, Guild guildData)
		{
			return Show(host, guildData, null);
		}
		
		/// <summary>
		/// 打开一个公会主面板，显示其他人的公会。
		/// </summary>
		public static GuildDialog Show(IHostingDialog host, Guild guildData, string pageName)
		{
			// 如果没有背景Dialog了，则显示Home。
			if (host == null)
			{
				// Falls back to the first existing full-screen dialog, and creates a red one only
				// when none is found.
				host = GetFirstDialogOfType(typeof(FullScreenDialog)) as IHostingDialog;
				
				if (host == null)
				{
					host = FullScreenDialog.ShowRed();
				}
			}
			
			// The dialog is built first and then handed to the host to display.
			GuildDialog mainDialog = CreateDialog<GuildDialog>(host, resourceURL, guildData, pageName);
			
			host.HostDialog(mainDialog);
			
			return mainDialog;
		}
		#endregion

		#region 页面操作
		private void _OnGuildRequiredClicked()
		{
			_SetAndShowUI(new GuildRequiredPanel(_changeControlGrid, _OnCreateRequested, _OnSearchRequested));
		}

		private void _OnSearchClicked()
		{
			var panel = new GuildSearchPanel(_changeControlGrid, true, true);
			
			panel.AddSelectionListener(new ValueCallback<GuildListItem2>(_OnGuildSelected));
			
			_SetAndShowUI(panel);
		}

		private void _OnCreateClicked()
		{
			// The check passes values 0 and 5; on failure the message names the FormationTable
			// cell (0, 5) with level 5, and selection goes back to "info" so the create tab does
			// not stay chosen.
			if (Player.Current.MainCity.CheckSelfCondition(0L, 5L))
			{
				_SetAndShowUI(new GuildCreatePanel(_changeControlGrid, this));
			}
			else
			{
				MessageDialog2.ShowMessage(TextHelper.FormatLocalized("Requires {0} Lv.{1}", new object[] { FormationTable.Current.GetCell(0L, 5L).Name, 5 }));
				
				SelectPage("info");
			}
		}

		private void _OnInviteClicked()
		{
			// Pushes a sub-level under "invite_player" and opens its "Received" tile at once; the
			// back key pops it.
			_currentPage.Push
			(
				"invite_player",
				new TileInfo[]
				{
					new MenuItem
					{
						Key                   = "invites",
						OptionalString                  = Localization.Get("Received"),
						IconName         = null,
						Optional2DVector = new Vector2(60f, 64f),
						Optional2DLimit             = Player.Current.InviteCount,
						action                 = _OnReceivedInvitesClicked
					},
					new MenuItem
					{
						Key                   = "sent_applications",
						OptionalString                  = Localization.Get("Sent"),
						IconName         = null,
						Optional2DVector = new Vector2(64f, 64f),
						Optional2DLimit             = 0,
						action                 = _OnSentApplicationsClicked
					}
				}
			);
			
			SelectPage("invites");
		}

		private void _OnInfoClicked()
		{
			_SetAndShowUI(new GuildInfoControl(_changeControlGrid, this));
		}

		private void _OnWarClicked()
		{
			// The war, signup and faction tiles all open ArenaFactionPanel, differing only in the
			// number passed.
			_SetAndShowUI(new ArenaFactionPanel(_changeControlGrid, 0));
		}

		private void _OnArenaSignupClicked()
		{
			_SetAndShowUI(new ArenaFactionPanel(_changeControlGrid, 3));
		}

		private void _OnArenaFactionClicked()
		{
			_SetAndShowUI(new ArenaFactionPanel(_changeControlGrid, 5));
		}

		private void _OnTransferClicked()
		{
			// Pushes a sub-level under "transfer" with status and war tiles; both carry the key
			// "capital", which is then selected.
			_currentPage.Push
			(
				"transfer",
				new TileInfo[]
				{
					new MenuItem
					{
						Key                   = "capital",
						OptionalString                  = Localization.Get("Status"),
						IconName         = null,
						Optional2DVector = new Vector2(64f, 64f),
						Optional2DLimit             = 0,
						action                 = _OnCapitalStatusClicked
					},
					new MenuItem
					{
						Key                   = "capital",
						OptionalString                  = Localization.Get("War"),
						IconName         = null,
						Optional2DVector = new Vector2(64f, 64f),
						Optional2DLimit             = 0,
						action                 = _OnCapitalWarClicked
					}
				}
			);
			
			SelectPage("capital");
		}

		private void _OnManagementClicked()
		{
			_SetAndShowUI(new LabeledControl(_changeControlGrid, _data));
		}
		
		private void _OnMemberClicked()
		{
			_SetAndShowUI(new GuildMemberListControl(_changeControlGrid, this));
		}

		private void _OnGiftClicked()
		{
			_SetAndShowUI(new GiftTabPanel(_changeControlGrid));
		}

		private void _OnApplicantsClicked()
		{
			// The "Received" badge starts at the applicant count and is kept current by
			// _Data_PropertyChanged under the key "manage_members".
			_currentPage.Push
			(
				"applicants",
				new TileInfo[]
				{
					new MenuItem
					{
						Key                   = "manage_members",
						OptionalString                  = Localization.Get("Received"),
						IconName         = null,
						Optional2DVector = new Vector2(60f, 64f),
						Optional2DLimit             = _data.ApplicantCount,
						action                 = _OnReceivedApplicationsClicked
					},
					new MenuItem
					{
						Key                   = "sent_invites",
						OptionalString                  = Localization.Get("Sent"),
						IconName         = null,
						Optional2DVector = new Vector2(64f, 64f),
						Optional2DLimit             = 0,
						action                 = _OnSentInvitesClicked
					},
					new MenuItem
					{
						Key                   = "search_players",
						OptionalString                  = Localization.Get("Search"),
						IconName         = null,
						Optional2DVector = new Vector2(64f, 64f),
						Optional2DLimit             = 0,
						action                 = _OnSearchPlayersClicked
					}
				}
			);
			
			SelectPage("manage_members");
		}

		private void _OnRankingClicked()
		{
			_SetAndShowUI(new GuildRankingControl(_changeControlGrid, this));
		}

		private void _OnRecordsClicked()
		{
			_SetAndShowUI(new GuildInfoControl2(_changeControlGrid, this));
		}

		/// <summary>
		/// Called back by GuildRequiredPanel; in the no-guild tile set this key opens the create
		/// panel.
		/// </summary>
		private void _OnCreateRequested()
		{
			SelectPage("edit_premissions");
		}

		/// <summary>
		/// In the no-guild tile set this key opens the guild search panel.
		/// </summary>
		private void _OnSearchRequested()
		{
			SelectPage("members");
		}

		private void _OnReceivedInvitesClicked()
		{
			_SetAndShowUI(new GuildRosterPanel(_changeControlGrid, this, GuildRosterPanel.TabMode.StatsBoard));
		}

		private void _OnSentApplicationsClicked()
		{
			_SetAndShowUI(new GuildRosterPanel(_changeControlGrid, this, GuildRosterPanel.TabMode.PowerBoard));
		}

		private void _OnCapitalStatusClicked()
		{
			_SetAndShowUI(new GuildData(_changeControlGrid, this));
		}

		private void _OnCapitalWarClicked()
		{
			_SetAndShowUI(new GuildWarPanel(_changeControlGrid, this));
		}

		private void _OnReceivedApplicationsClicked()
		{
			// Received applications and sent invites open the same list mode.
			_SetAndShowUI(new GuildListControl(_changeControlGrid, this, GuildListControl.GuildListMode.MemberRequest));
		}

		private void _OnSentInvitesClicked()
		{
			_SetAndShowUI(new GuildListControl(_changeControlGrid, this, GuildListControl.GuildListMode.MemberRequest));
		}

		private void _OnSearchPlayersClicked()
		{
			var results = new SearchResultsControl(_changeControlGrid, true);
			
			results.AddSelectionHandler(new ValueCallback<LordListItem>(_OnPlayerSelected));
			
			_SetAndShowUI(results);
		}
		#endregion

		private void Unity_GetGuildInfoCompleted(PlayerSyncResponse response, ManagedSocket socket)
		{
			// Only a successful reply is copied in; on failure _data keeps its current contents.
			if (BaseResponse.SUCCESS(response))
			{
				_data.Assign(response.Troops);
			}
		}
		
		private void _OnGuildSelected(GuildListItem2 listElement)
		{
			// Converts the item's world position to screen space and divides by the manual scale,
			// giving the point the pop-up is centered on.
			var pointerPosition = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(listElement.UIObject.transform.position) / AppEnvironment.GetManualScale();

			// The rect is centered on that point and sized like the item: a point of (400, 300)
			// with a 200 by 80 item gives x 300, y 260, width 200, height 80.
			GuildJoinDialog.Show
			(
				new Rect(pointerPosition.x - listElement.Item.width / 2, pointerPosition.y - listElement.Item.height / 2, listElement.Item.width, listElement.Item.height),
				listElement.Data as Guild,
				this
			);
		}
		
		private void _OnPlayerSelected(LordListItem listElement)
		{
			// Same centering as for a selected guild, but for a player row, opening the player
			// actions pop-up.
			var pointerPosition = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(listElement.UIObject.transform.position) / AppEnvironment.GetManualScale();

			GuildActionsDialog.Show
			(
				new Rect(pointerPosition.x - listElement.Item.width / 2, pointerPosition.y - listElement.Item.height / 2, listElement.Item.width, listElement.Item.height),
				listElement.Data as Player,
				this
			);
		}
	}
}
