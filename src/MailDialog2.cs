/*
 * Shows one mail entry in a dialog that blocks the background and closes on a tap outside it.
 * _InitializeDialog marks the entry read, caches the widgets it rewrites later, and wires each
 * button to a ClickHandlers instance that holds the same entry. It also subscribes to the entry's
 * PropertyChanged so that Refresh redraws the dialog on every change, and _DestroyDialog removes
 * that subscription. Refresh is the only place that writes the labels and the star and translate
 * sprites; TranslateState fetches translated text and calls back into it.
 */
using Mineria.GUI;

public sealed partial class MailDialog2 : UIDialog
{
	/// <summary>
	/// The entry being shown; ClickHandlers.mail holds the same reference.
	/// </summary>
	private ArmyData mail;

	private bool showTranslation;

	private UISprite starButtonSprite;

	private UISprite starSprite;

	private UISprite translateButtonSprite;

	private LordNameplate nameplate;

	private UIPrefabLoader portraitLoader;

	private UILabel timeLabel;

	private UILabel titleLabel;

	private UILabel contentLabel;

	public MailDialog2()
	{
	}

	/// <summary>
	/// Only the portrait loader and the translate button are null-checked; the other widgets looked
	/// up here are used without checks.
	/// </summary>
	protected void _InitializeDialog(ArmyData postInfo)
	{
		ClickHandlers handlers = new ClickHandlers();
		handlers.mail = postInfo;
		handlers.owner = this;
		_backgroundMode = BackgroundMode.BlockedAndTapToDismiss;
		_fullScreenEffect = FullScreenEffect.Disabled;
		
		MessageDialog3.AdjustBottomAnchor(this.DialogObject);
		this.mail = handlers.mail;
		// IsRead is set before subscribing, so this assignment does not reach this dialog's
		// Refresh through OnMailPropertyChanged.
		this.mail.IsRead = true;
		this.mail.PropertyChanged += this.OnMailPropertyChanged;
		// The dialog opens on the translated text when a translation is already stored on the
		// entry.
		this.showTranslation = !string.IsNullOrEmpty(this.mail.CustomContent);
		
		this.timeLabel = this.DialogObject.GetChild<UILabel>(new object[]
		{
			"Info Panel", 
			"Time Label"
		});
		this.titleLabel = this.DialogObject.GetChild<UILabel>(new object[]
		{
			"Title Panel", 
			"Title Label"
		});
		this.contentLabel = this.DialogObject.GetChild<UILabel>(new object[]
		{
			"Content Panel", 
			"Content Label"
		});
		// Centres the label on its own width and shifts it with the manual screen height: a height
		// of 740 gives y = (740 - 640) / 2 - 66 = -16, and 640 gives -66.
		this.contentLabel.transform.localPosition = new UnityEngine.Vector3(this.contentLabel.width / -2, (AppEnvironment.GetManualScreenSize().y - 640f) / 2f - 66f, 0f);
		
		this.starButtonSprite = this.DialogObject.GetChild<UISprite>(new object[]
		{
			"Title Panel", 
			"Star Button"
		});
		this.starSprite = this.DialogObject.GetChild<UISprite>(new object[]
		{
			"Content Panel", 
			"Star Button", 
			"Star"
		});
		this.translateButtonSprite = this.DialogObject.GetChild<UISprite>(new object[]
		{
			"Content Panel", 
			"Translate Button"
		});
		
		this.nameplate = new LordNameplate(this.DialogObject.GetChild(new object[]
		{
			"Info Panel", 
			"Player Info"
		}));
		this.portraitLoader = this.DialogObject.GetChild<UIPrefabLoader>(new object[]
		{
			"Info Panel", 
			"Portrait Stage"
		});
		// Without a portrait stage, portrait clicks and portrait updates in Refresh are skipped.
		if (this.portraitLoader != null)
		{
			this.portraitLoader.GetEventListener().onClick = new UIEventListener.VoidDelegate(handlers.OnPortraitClick);
		}
		
		this.DialogObject.GetChild(new object[]
		{
			"Title Panel", 
			"Close Button"
		}).GetEventListener().onClick = new UIEventListener.VoidDelegate(handlers.OnCloseClick);
		
		this.DialogObject.GetChild(new object[]
		{
			"Content Panel", 
			"Reply Button"
		}).GetEventListener().onClick = new UIEventListener.VoidDelegate(handlers.OnReplyClick);
		
		this.DialogObject.GetChild(new object[]
		{
			"Title Panel", 
			"Star Button"
		}).GetEventListener().onClick = new UIEventListener.VoidDelegate(handlers.OnTitleStarClick);
		this.DialogObject.GetChild(new object[]
		{
			"Content Panel", 
			"Like Button"
		}).GetEventListener().onClick = new UIEventListener.VoidDelegate(handlers.OnLikeClick);
		this.DialogObject.GetChild(new object[]
		{
			"Content Panel", 
			"Star Button"
		}).GetEventListener().onClick = new UIEventListener.VoidDelegate(handlers.OnStarClick);
		this.DialogObject.GetChild(new object[]
		{
			"Content Panel", 
			"Payload Button"
		}).GetEventListener().onClick = new UIEventListener.VoidDelegate(handlers.OnPayloadClick);
		this.DialogObject.GetChild(new object[]
		{
			"Content Panel", 
			"Block Button"
		}).GetEventListener().onClick = new UIEventListener.VoidDelegate(handlers.OnBlockClick);
		// For system senders the like, star and block buttons get the "Button Infinity D" sprite
		// and the title star is hidden; their click handlers stay attached.
		if (this.mail.Sender.IsSystemAccount)
		{
			this.DialogObject.GetChild<UISprite>(new object[]
			{
				"Content Panel", 
				"Like Button"
			}).spriteName = "Button Infinity D";
			this.DialogObject.GetChild<UISprite>(new object[]
			{
				"Content Panel", 
				"Star Button"
			}).spriteName = "Button Infinity D";
			this.DialogObject.GetChild<UISprite>(new object[]
			{
				"Content Panel", 
				"Block Button"
			}).spriteName = "Button Infinity D";
			this.DialogObject.GetChild(new object[]
			{
				"Title Panel", 
				"Star Button"
			}).SetActive(false);
		}
		this.DialogObject.GetChild(new object[]
		{
			"Content Panel", 
			"Dismiss Button"
		}).GetEventListener().onClick = new UIEventListener.VoidDelegate(handlers.OnDismissClick);
		
		// With translation disabled in settings the button is greyed but still clickable, and
		// OnTranslateClick then turns the flag straight back off.
		if (this.translateButtonSprite != null)
		{
			if (GameSettings2.Current.DisableTranslation)
			{
				this.translateButtonSprite.gameObject.Grayscale(true);
			}
			this.translateButtonSprite.GetEventListener().onClick = new UIEventListener.VoidDelegate(this.OnTranslateClick);
		}
		this.UpdateBlockButton();
		this.Refresh();
	}

	protected override void _DestroyDialog()
	{
		// Without this, the entry would keep a delegate to the destroyed dialog and call Refresh
		// on it at its next change.
		this.mail.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnMailPropertyChanged);
		base._DestroyDialog();
	}

	/// <summary>
	/// Only switching on with no stored CustomContent goes to the server, behind a blocking dialog
	/// titled by "App_Translating"; TranslateState stores the result and refreshes. Switching off,
	/// or on with a stored translation, just refreshes.
	/// </summary>
	private void OnTranslateClick(UnityEngine.GameObject gameObject)
	{
		this.showTranslation = !this.showTranslation;
		if (this.showTranslation && string.IsNullOrEmpty(this.mail.CustomContent))
		{
			if (!GameSettings2.Current.DisableTranslation)
			{
				TranslateState state = new TranslateState();
				state.owner = this;
				state.blockingDialog = BlockingDialog.CreateBlockingDialog();
				state.blockingDialog.DialogObject.GetChild<UILocalize>("Title Label").key = "App_Translating";
				new ApiRequest806().WithRequest(new MailActionRequest
				{
					Target = new ArmyData
					{
						Id = this.mail.Id,
						Language = GameSettings.TranslationLanguage
					}
				}).SetDeferredHandler(new ServerRequest<MailActionRequest, ArmyListResponse>.ResponseCallback(state.OnTranslateResponse));
			}
			else
			{
				this.showTranslation = false;
				this.Refresh();
			}
		}
		else
		{
			this.Refresh();
		}
	}

	/// <summary>
	/// Sets the block button and its star sprite from the player's ignore list; it runs only from
	/// _InitializeDialog, so it does not follow later changes while the dialog is open.
	/// </summary>
	private void UpdateBlockButton()
	{
		if (Player.Current.IsUserIgnored(this.mail.Sender.UserID))
		{
			this.DialogObject.GetChild<UISprite>(new object[]
			{
				"Content Panel", 
				"Block Button"
			}).spriteName = "Button Tier 3 Enabled";
			this.DialogObject.GetChild<UISprite>(new object[]
			{
				"Content Panel", 
				"Block Button", 
				"Star"
			}).spriteName = "Star Ranked";
		}
		else
		{
			this.DialogObject.GetChild<UISprite>(new object[]
			{
				"Content Panel", 
				"Block Button"
			}).spriteName = "Button Tier 3 Disabled";
			this.DialogObject.GetChild<UISprite>(new object[]
			{
				"Content Panel", 
				"Block Button", 
				"Star"
			}).spriteName = "Star Unrank";
		}
	}

	private void OnMailPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
	{
		this.Refresh();
	}

	/// <summary>
	/// Rebuilds everything shown from mail and showTranslation; it only overwrites widget values,
	/// so it can be called any number of times.
	/// </summary>
	private void Refresh()
	{
		this.nameplate.SetLordInfo(this.mail.Sender);
		if (this.portraitLoader != null && this.mail.Sender != null)
		{
			this.portraitLoader.Prefab = this.mail.Sender.PortraitPrefab;
		}
		// The age is server time minus SentAt, formatted by FormatDuration and put into the
		// localized "App_DateTimeAgo" pattern.
		this.timeLabel.text = string.Format(Localization.Get("App_DateTimeAgo"), TextHelper.FormatDuration(ServerClock.GetServerNow() - this.mail.SentAt));
		if (this.showTranslation)
		{
			this.titleLabel.text = this.mail.TitlePreview;
			this.contentLabel.text = MapBookmark.ExpandShortcuts(this.mail.CustomContent);
		}
		else
		{
			this.titleLabel.text = this.mail.Title.LimitLengthTo(40);
			this.contentLabel.text = MapBookmark.ExpandShortcuts(this.mail.Content);
		}
		// Bookmarks are parsed from the original Content even while the translation is shown,
		// matching what OnPayloadClick opens.
		if (MapBookmark.ParseAll(this.mail.Content).Count > 0)
		{
			this.DialogObject.GetChild(new object[]
			{
				"Content Panel", 
				"Payload Button"
			}).gameObject.SetActive(true);
		}
		else
		{
			this.DialogObject.GetChild(new object[]
			{
				"Content Panel", 
				"Payload Button"
			}).gameObject.SetActive(false);
		}
		// Both star sprites mirror IsStarred; the star handlers only flip IsStarred, so the
		// sprites change when that raises PropertyChanged and reaches Refresh.
		this.starButtonSprite.spriteName = (this.mail.IsStarred ? "Star Ranked" : "Star Unrank");
		this.starSprite.spriteName = (this.mail.IsStarred ? "Star Ranked" : "Star Unrank");
		if (this.translateButtonSprite != null)
		{
			this.translateButtonSprite.spriteName = (this.showTranslation ? "Icon Translation Disabled" : "Button Tier 3 Enabled");
		}
	}

	public static MailDialog2 Show(ArmyData postInfo)
	{
		// Received entries use the "Light_Small" layout and sent ones "Light_Small_Shift";
		// postInfo is passed on as the creation argument.
		return UIDialog.CreateDialog<MailDialog2>(GameViewHelper.GetRootObject(), (!postInfo.IsSent) ? "Light_Small" : "Light_Small_Shift", postInfo);
	}

	private sealed partial class ClickHandlers
	{
		internal ArmyData mail;

		internal MailDialog2 owner;

		public ClickHandlers()
		{
		}

		internal void OnPortraitClick(UnityEngine.GameObject go)
		{
			LordProfileDialog.ShowForLord(mail.Sender);
		}

		internal void OnCloseClick(UnityEngine.GameObject go)
		{
			owner.CloseDialog();
		}

		internal void OnReplyClick(UnityEngine.GameObject go)
		{
			owner.CloseDialog();
			LordMessageDialog.Create(mail.Sender);
		}

		internal void OnTitleStarClick(UnityEngine.GameObject go)
		{
			mail.IsStarred = !mail.IsStarred;
		}

		internal void OnLikeClick(UnityEngine.GameObject go)
		{
			LordProfileDialog.ShowForLord(mail.Sender);
		}

		internal void OnStarClick(UnityEngine.GameObject go)
		{
			mail.IsStarred = !mail.IsStarred;
		}

		/// <summary>
		/// Shows the first map bookmark of the post on the map.
		/// </summary>
		internal void OnPayloadClick(UnityEngine.GameObject go)
		{
			// Only the first bookmark is used: its continent code is resolved through WorldMap and
			// its PosX and PosY give the tile. With no bookmarks the click does nothing and the
			// dialog stays open.
			System.Collections.Generic.List<MapBookmark> bookmarks = MapBookmark.ParseAll(mail.Content);
			if (bookmarks.Count > 0)
			{
				owner.CloseDialog();
				SH.Scene.MainScene.ToggleTileAt(WorldMap.Current.FindContinent(bookmarks[0].ContinentCode), new UnityEngine.Vector2(bookmarks[0].PosX, bookmarks[0].PosY));
			}
		}

		/// <summary>
		/// Toggles the sender on the ignore list, as the chat and lord popups do.
		/// </summary>
		internal void OnBlockClick(UnityEngine.GameObject go)
		{
			// Both branches run after the dialog closes: an ignored sender is removed from the
			// ignore list; otherwise PromptSendMessage gets the sender's name and id.
			owner.CloseDialog();
			if (Player.Current.IsUserIgnored(mail.Sender.UserID))
			{
				Player.Current.RemoveIgnoredUser(mail.Sender.Name, mail.Sender.UserID);
			}
			else
			{
				Player.Current.PromptSendMessage(mail.Sender.Name, mail.Sender.UserID);
			}
		}

		/// <summary>
		/// Deletes the post and closes the dialog.
		/// </summary>
		internal void OnDismissClick(UnityEngine.GameObject go)
		{
			owner.CloseDialog();
			Player.Current.Mail.DeleteMail(mail);
		}
	}

	private sealed partial class TranslateState
	{
		internal BlockingDialog blockingDialog;

		internal MailDialog2 owner;

		public TranslateState()
		{
		}

		/// <summary>
		/// The blocking dialog is closed in every case, before storing the translation or falling
		/// back to the original text.
		/// </summary>
		internal void OnTranslateResponse(ArmyListResponse response, ManagedSocket socket)
		{
			blockingDialog.CloseDialog();
			// Success needs a successful status and at least one returned mail; only the first
			// one's CustomContent is used.
			if (Mineria.Network.BaseResponse.SUCCESS(response) && response.Mails != null && response.Mails.Length > 0)
			{
				owner.mail.CustomContent = response.Mails[0].CustomContent;
			}
			else
			{
				// Without this reset, Refresh would show an empty CustomContent as the
				// translation.
				owner.showTranslation = false;
			}
			owner.Refresh();
		}
	}
}
