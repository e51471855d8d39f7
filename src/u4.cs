/*
 * Builds the chat screen along with several small types: a map cell popup, serialized data
 * holders, request bindings and a building control. The chat dialog shows one of three shared
 * message lists (world, guild, guild help) in a virtualized list. It keeps a separate unsent draft
 * per tab in PlayerPrefs and remembers the last tab, so it reopens there. Sending adds the message
 * to the local list first and then issues a request that carries that message's ID and text. A
 * per-frame update callback is registered only while a countdown (chat ban or recruit cooldown) is
 * on screen, and is unregistered when the countdown ends or the tab changes.
 */
using System;
using System.Collections.Generic;
using Mineria;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Network;
using Mineria.Utils;
using SH.Controller;
using SH.GUI.Dialog;
using SH.Model;
using UnityEngine;

/// <summary>
/// chatMode selects the tab: 0 world, 1 guild, 2 guild help. It is also the suffix of the
/// PlayerPrefs key that holds each tab's draft, so ChatWindow_InputString1 is the guild draft.
/// </summary>
public sealed class ChatDialog : UIDialog, IHostedDialog, IHostedDialogBackAction, IUpdatable {
  int chatMode;
  NavigationBar tabBar;
  VirtualizedListView2 messageList;
  UIInput chatInput;
  GuildRequiredPanel guildRequiredPanel;
  /// <summary>
  /// Found at the world tab button path. It is shown only on the world tab while the player is chat
  /// banned, and its Content/Message label holds the remaining ban time.
  /// </summary>
  GameObject chatBanPanel;
  GameObject chatInputPanel;
  GameObject guildRecruitPanel;
  GameObject guildHelpButton;
  GameObject translationButton;
  ServerTimeLabel serverTimeLabel;
  /// <summary>
  /// Cached end of the personal recruit cooldown. It stays null until the first read, so
  /// GetRecruitCooldown loads it from PlayerPrefs once per instance.
  /// </summary>
  DateTime? recruitCooldown;
  /// <summary>
  /// Shared by every instance: it is created on the first initialization and reused, so each dialog
  /// assigns the same delegate object to the input's onSelect.
  /// </summary>
  static UIEventListener.BoolDelegate inputSelectHandler;
  /// <summary>
  /// When nothing is stored, the default is the serialized current UTC time, which is at or before
  /// now by the next comparison, so a player who never posted has no cooldown. The loaded value
  /// passes through SetRecruitCooldown, which also writes it back.
  /// </summary>
  protected DateTime GetRecruitCooldown() {
    if (!recruitCooldown.HasValue) SetRecruitCooldown(JsonHelper.DeserializeGeneric<DateTime>(PlayerPrefs.GetString("ChatWindow_GuildRecruitCooldown", MineriaExtensions.ToJson(DateTime.UtcNow))));
    return recruitCooldown.Value;
  }

  /// <summary>
  /// Updates the cache and persists it at once, so the cooldown survives closing the dialog or
  /// restarting the app.
  /// </summary>
  protected void SetRecruitCooldown(DateTime value) {
    recruitCooldown = value;
    PlayerPrefs.SetString("ChatWindow_GuildRecruitCooldown", MineriaExtensions.ToJson(value));
  }

  public bool IsWorldChatActive() {
    return chatMode == 0;
  }

  /// <summary>
  /// Runs each frame only while registered with UpdateManager. With world chat enabled it counts
  /// down the chat ban; otherwise, while the recruit panel is visible, it counts down the guild's
  /// next recruit time (server clock) or the personal cooldown (UTC). When a countdown reaches zero
  /// it unregisters before rebuilding the view, and the rebuild registers again only if a countdown
  /// is still running.
  /// </summary>
  public void OnUpdate() {
    // Makes a callback that arrives after disposal a no-op.
    if (!IsDisposed) {
      if (GameSettings2.Current.WorldChatEnabled) {
        // Example: a ban ending 90 seconds after server now shows a 90-second duration that
        // shrinks each frame. Once IsChatBanned turns false, the callback is removed and, if the
        // world tab is shown, it is rebuilt so the messages return.
        if (Player.Current.IsChatBanned) MineriaExtensions.GetChild<UILabel>(chatBanPanel, "Content/Message").text = TextHelper.FormatDuration(Player.Current.ChatBan - ServerClock.GetServerNow());else {
          UpdateManager.UnregisterCallback(this);
          if (chatMode == 0) ShowWorldTab();
        }
      } else if (guildRecruitPanel.activeSelf) {
        if (Player.Current.CurrentGuild != null) {
          // Guild members count down against server time: the button stays yellow and its label
          // shows the remaining time instead of the send text.
          if (Player.Current.CurrentGuild.NextGuildRecruit > ServerClock.GetServerNow()) {
            MineriaExtensions.GetChild<UISprite>(guildRecruitPanel, "Button").spriteName = "Yellow Button";
            MineriaExtensions.GetChild<UILabel>(guildRecruitPanel, new object[] {
              "Button",
              "Button Label"
            }).text = TextHelper.FormatDuration(Player.Current.CurrentGuild.NextGuildRecruit - ServerClock.GetServerNow());
          } else {
            UpdateManager.UnregisterCallback(this);
            UpdateRecruitButton();
          }
        } else if (GetRecruitCooldown() > DateTime.UtcNow) {
          MineriaExtensions.GetChild<UISprite>(guildRecruitPanel, "Button").spriteName = "Yellow Button";
          MineriaExtensions.GetChild<UILabel>(guildRecruitPanel, new object[] {
            "Button",
            "Button Label"
          }).text = TextHelper.FormatDuration(GetRecruitCooldown() - DateTime.UtcNow);
        } else {
          UpdateManager.UnregisterCallback(this);
          UpdateRecruitButton();
        }
      }
    }
  }

  /// <summary>
  /// Returning false keeps the dialog open. A pushed tab bar level is popped first, and back closes
  /// the dialog only at depth 1 or less.
  /// </summary>
  public bool OnBack(IHostingDialog host) {
    bool closes = true;
    if (tabBar.GetDepth() > 1) {
      tabBar.Pop();
      closes = false;
    }
    return closes;
  }

  /// <summary>
  /// When another dialog follows in the host, this one is only hidden and keeps its state for
  /// GoBack. When nothing follows, it is disposed.
  /// </summary>
  public void OnRemoved(IHostingDialog host, IHostedDialog next) {
    if (next != null) DialogObject.SetActive(false);else Dispose();
  }

  public UIDialog Dialog {
    get {
      return this;
    }
  }

  public IHostedDialogBackAction BackAction {
    get {
      return this;
    }
  }

  /// <summary>
  /// Reactivates the hidden dialog and restores the host title, which the dialog shown in between
  /// may have changed.
  /// </summary>
  public IHostedDialog GoBack(IHostingDialog host, IHostedDialog previous) {
    DialogObject.SetActive(true);
    _host.Title = Localization.Get("All_Chat");
    return this;
  }

  public Type DialogType {
    get {
      return GetType();
    }
  }

  /// <summary>
  /// When on, the knob moves to x = 40 with the yellow sprite; when off, it moves to x = -40 with
  /// the blue sprite. Its y and z are kept.
  /// </summary>
  void UpdateToggleSwitch(GameObject toggle, bool isOn) {
    UISprite knob = MineriaExtensions.GetChild<UISprite>(toggle, "Switch Background/Switch Toggle");
    knob.spriteName = isOn ? "Yellow Icon Small Button" : "Blue Icon Small Button";
    knob.transform.localPosition = new Vector3(isOn ? 40 : -40, knob.transform.localPosition.y, knob.transform.localPosition.z);
  }

  /// <summary>
  /// Looks up child objects, wires the buttons and input, builds the tab bar, clears old
  /// selections, subscribes to the three message lists and the player, then activates the saved
  /// tab. Each subscription here has a matching removal in _DestroyDialog; a new subscription
  /// without one would leave a handler on a list that outlives the dialog.
  /// </summary>
  protected void _InitializeDialog() {
    _host.Title = Localization.Get("All_Chat");
    chatInputPanel = DialogObject.GetChild("Content/ChatInput");
    guildRecruitPanel = DialogObject.GetChild("Content/Sliding Chat Panel/Guild Recruit Button");
    guildHelpButton = DialogObject.GetChild("Content/Sliding Chat Panel/GuildHelpButton");
    serverTimeLabel = new ServerTimeLabel(DialogObject.GetChild<UILabel>("Content/Panel/Description"));
    translationButton = DialogObject.GetChild("Content/Sliding Chat Panel/TranslationButton");

    // The translation toggle is shown, with its knob set from GameSettings.isOfflineMode, only
    // when translation is not disabled.
    if (!GameSettings2.Current.DisableChatTranslation) {
      translationButton.SetActive(true);
      translationButton.GetEventListener().onClick = OnTranslationClicked;
      UpdateToggleSwitch(translationButton, GameSettings.isOfflineMode);
    } else {
      translationButton.SetActive(false);
    }

    MineriaExtensions.GetEventListener(guildRecruitPanel, "Button").onClick = OnRecruitClicked;
    chatInput = MineriaExtensions.GetChild<UIInput>(DialogObject, new object[] {
      "Content",
      "ChatInput",
      "Input"
    });
    DialogObject.GetChild("Content/ChatInput/SendButton").GetEventListener().onClick = OnSendClicked;
    // chatMode is still 0 here, so this reads ChatWindow_InputString0, the world draft.
    chatInput.value = PlayerPrefs.GetString("ChatWindow_InputString" + chatMode, string.Empty);
    UIEventListener inputListener = chatInput.GetEventListener();
    if (inputSelectHandler == null) inputSelectHandler = OnInputSelect;
    inputListener.onSelect = inputSelectHandler;
    UILabel inputLabel = MineriaExtensions.GetChild<UILabel>(chatInput, new object[] {
      "Label"
    });
    // The label is as wide as the screen minus 1108 units, divided by the label's scale. A
    // 1920-wide screen gives 812 at scale 1 and 406 at scale 2.
    inputLabel.width = (int)((AppEnvironment.GetManualScreenSize().x - 1108.0f) / inputLabel.transform.localScale.x);
    messageList = MineriaExtensions.GetChild<VirtualizedListView2>(DialogObject, new object[] {
      "Content",
      "Panel"
    });
    // The list area is the screen minus 580 units of width, so 1920x1080 gives 1340x1080.
    messageList.ViewSize = AppEnvironment.GetManualScreenSize() - new Vector2(580.0f, 0.0f);
    messageList.Factory = new ItemViewFactory(new ValueCallback<MessageListItem>(OnItemClicked));
    chatBanPanel = DialogObject.GetChild("Content/Tab Group/Button Container/ChatTabButton");
    tabBar = new NavigationBar(DialogObject.GetChild(new object[] {
        "Content",
        "Tab Group"
      }));
    tabBar.AddSelectionHandler(new NavigationBar.SelectionHandler(OnTabSelected));
    tabBar.AddRefreshHandler(new EventHandler(OnNavigationRefresh));
    // Each tab is a ChatTabItem whose Callback is what OnTabSelected runs. The Key strings are the
    // ones ActivateByKey, SelectByKey and FindItem look up.
    List<TileInfo> tabs = new List<TileInfo>();

    {
      ChatTabItem tab = new ChatTabItem();
      tab.Key = "World_TabTag";
      tab.OptionalString = Localization.Get("All_Chat");
      tab.IconName = "Tab Button - ChatInputOff";
      tab.Optional2DVector = new Vector2(72f, 70f);
      tab.Callback = () => SelectWorldTab();
      tabs.Add(tab);
    }
    {
      ChatTabItem tab = new ChatTabItem();
      tab.Key = "Guild_TabTag";
      tab.OptionalString = Localization.Get("Team_Title");
      tab.IconName = "Tab Button - ChatInputOff";
      tab.Optional2DVector = new Vector2(104f, 66f);
      tab.Callback = () => SelectGuildTab();
      tabs.Add(tab);
    }

    // The help tab is added only for guild members. Its Optional2DLimit carries the help count,
    // which OnGuildHelpChanged keeps current.
    if (Player.Current.GuildInfo != null) {
      {
        ChatTabItem tab = new ChatTabItem();
        tab.Key = "Help_TabTag";
        tab.OptionalString = Localization.Get("All_Support");
        tab.IconName = "Tab Button - ChatInputOff";
        tab.Optional2DVector = new Vector2(64f, 48f);
        tab.Optional2DLimit = ChatMessage.GuildHelpCount;
        tab.Callback = () => SelectHelpTab();
        tabs.Add(tab);
      }
    }

    // All tabs go in as one level; OnBack pops only levels pushed beyond this one.
    tabBar.Push(null, tabs.ToArray());

    // Clears selections left from an earlier open so no row starts highlighted. These lists are
    // shared, not owned by this dialog.
    for (int i = 0; i < ChatMessage.WorldChat.Count; i++) {
      ChatMessage.WorldChat[i].IsSelected = false;
    }

    ChatMessage.WorldChat.CollectionChanged += OnWorldChatChanged;

    for (int i = 0; i < ChatMessage.GuildChat.Count; i++) {
      ChatMessage.GuildChat[i].IsSelected = false;
    }

    ChatMessage.GuildChat.CollectionChanged += OnGuildChatChanged;

    for (int i = 0; i < ChatMessage.GuildHelp.Count; i++) {
      ChatMessage.GuildHelp[i].IsSelected = false;
    }

    ChatMessage.GuildHelp.CollectionChanged += OnGuildHelpChanged;
    PositionTabBar();

    // Reopens the last tab: 0 world, 1 guild, 2 help. Any other stored value matches no case, and
    // no tab is activated here.
    switch (PlayerPrefs.GetInt("ChatWindow_ChatTabInputMode", 0)) {
      case 0:
        tabBar.ActivateByKey("World_TabTag");
        break;
      case 1:
        tabBar.ActivateByKey("Guild_TabTag");
        break;
      case 2:
        tabBar.ActivateByKey("Help_TabTag");
        break;
    }

    Player.Current.PropertyChanged += OnPlayerPropertyChanged;
  }

  /// <summary>
  /// Reacts only to IsChatBanned, and only while the world tab is shown, since the other tabs hide
  /// the ban panel.
  /// </summary>
  void OnPlayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
    PropertyNameCollection names = new PropertyNameCollection(e);
    if (names.Contains(new object[] {"IsChatBanned"}) && IsWorldChatActive()) ShowWorldTab();
  }

  void OnWorldChatChanged(object sender, CollectionChangedEventArgs e) {
    // Shows the empty-list label when the world list has no messages, but only while the world tab
    // is shown. The tab switch methods also call it with null arguments to sync the label.
    if (chatMode == 0) DialogObject.GetChild("Content/Panel/NoFriendsLabel").SetActive(ChatMessage.WorldChat.Count == 0);
  }

  void OnGuildChatChanged(object sender, CollectionChangedEventArgs e) {
    if (chatMode == 1) DialogObject.GetChild("Content/Panel/NoFriendsLabel").SetActive(ChatMessage.GuildChat.Count == 0);
  }

  void OnGuildHelpChanged(object sender, CollectionChangedEventArgs e) {
    // The help tab never shows the empty label. The tab's count is refreshed whichever tab is
    // shown. FindItem returns nothing when the player had no guild at initialization, because the
    // help tab was never added.
    if (chatMode == 2) DialogObject.GetChild("Content/Panel/NoFriendsLabel").SetActive(false);
    TileInfo helpTab = tabBar.FindItem("Help_TabTag");

    if (helpTab != null) {
      helpTab.Optional2DLimit = ChatMessage.GuildHelpCount;
      tabBar.UpdateItem(helpTab);
    }
  }

  /// <summary>
  /// Stops the update callback, saves the current tab's draft, destroys the owned views and removes
  /// the handlers added to the shared lists and the player before the base teardown.
  /// </summary>
  protected override void _DestroyDialog() {
    UpdateManager.UnregisterCallback(this);
    PlayerPrefs.SetString("ChatWindow_InputString" + chatMode, chatInput.value);
    ResourceHelper.DestroyAndClear(ref tabBar);
    ResourceHelper.DestroyAndClear(ref messageList);
    ResourceHelper.DestroyAndClear(ref guildRequiredPanel);
    ResourceHelper.DestroyAndClear(ref serverTimeLabel);
    Player.Current.PropertyChanged -= OnPlayerPropertyChanged;
    ChatMessage.WorldChat.CollectionChanged -= OnWorldChatChanged;
    ChatMessage.GuildChat.CollectionChanged -= OnGuildChatChanged;
    ChatMessage.GuildHelp.CollectionChanged -= OnGuildHelpChanged;
    base._DestroyDialog();
  }

  /// <summary>
  /// Works on the trimmed text. Once it is non-empty, the box and its stored draft are cleared
  /// after the switch, even when the ban or guild check refused the send, or the help tab had no
  /// send case.
  /// </summary>
  void SendChatMessage() {
    if (!string.IsNullOrEmpty(chatInput.value)) {
      // Leading and trailing whitespace, including ideographic spaces (U+3000), is removed.
      // Input made only of spaces sends nothing and stays in the box.
      string text = chatInput.value.Trim();

      if (!string.IsNullOrEmpty(text)) {
        switch (chatMode) {
          case 0: {
            ChatMessage message;

            if (!Player.Current.IsChatBanned) {
              // The request carries message.Message, which may include the language prefix
              // AddLocalMessage added, not the raw typed text.
              message = AddLocalMessage(text, 0, ChatMessage.WorldChat);
              new LoadGameDataExchange().WithRequest(new LookupRequest() {
                secondText = message.Message,
                firstText = message.ID
              });
            } else {
              MessageDialog2.ShowErrorCode(ServerError.ERROR_CHAT_BANNED);
            }
          }
          break;
          case 1:
            if (Player.Current.GuildInfo != null) {
              {
                ChatMessage message = AddLocalMessage(text, 0, ChatMessage.GuildChatOrigin);
                new ServerRequest1201().WithRequest(new LookupRequest() { secondText = message.Message, firstText = message.ID });
              }
            } else {
              MessageDialog2.ShowNotice(Localization.Get("Error_NotInGuild"));
            }
            break;
        }

        // Clearing both the input and its stored draft keeps a sent message from reappearing when
        // the tab is reopened.
        chatInput.value = string.Empty;
        PlayerPrefs.SetString("ChatWindow_InputString" + chatMode, string.Empty);
      }
    }
  }

  /// <summary>
  /// The message is added to the list before any server reply arrives. The GUID in ID goes out as
  /// firstText with the request.
  /// </summary>
  ChatMessage AddLocalMessage(string text, int kind, ObservableList<ChatMessage> list) {
    // Kind comes from the caller: 0 for typed chat, 5 and 6 for the recruit posts in
    // OnRecruitClicked. SentAt uses server time.
    ChatMessage message = new ChatMessage() {
      Kind = kind,
      ID = Guid.NewGuid().ToString(),
      Message = text,
      SentAt = ServerClock.GetServerNow(),
      Sender = LordInfo.FromUser(Player.Current)
    };

    // With a default language code of en, the text hello becomes "#en hello". With an empty code
    // the text is left as typed.
    if (!string.IsNullOrEmpty(GameSettings2.Current.DefaultLanguageCode)) {
      message.Message = $"#{GameSettings2.Current.DefaultLanguageCode} {message.Message}";
    }
    
    list.Add(message);
    // Sorting after each add places the new message by ChatMessage's own ordering instead of
    // leaving it at the end.
    list.Sort();
    return message;
  }

  /// <summary>
  /// Resets the recruit panel's labels and sprite for the player's situation, then starts the
  /// per-frame countdown if a cooldown is still running. Calling OnUpdate right away shows the
  /// remaining time without waiting a frame. Does nothing while the panel is hidden.
  /// </summary>
  void UpdateRecruitButton() {
    if (guildRecruitPanel.activeSelf) {
      if (Player.Current.CurrentGuild != null) {
        MineriaExtensions.GetChild<UILabel>(guildRecruitPanel, "Label").text = Localization.Get("Chat_GuildRecruit");
        MineriaExtensions.GetChild<UILabel>(guildRecruitPanel, new object[] {
          "Button",
          "Button Label"
        }).text = Localization.Get("TV_Send");
        UISprite button = MineriaExtensions.GetChild<UISprite>(guildRecruitPanel, "Button");
        // The sprite follows guild permission 64, except that JoinType 2 sets the yellow sprite
        // below regardless.
        button.spriteName = Player.Current.HasGuildPermission(64) ? "Yellow Button" : "Yellow Button Disabled";

        if (Player.Current.CurrentGuild.JoinType == 2) {
          MineriaExtensions.GetChild<UISprite>(guildRecruitPanel, "Button").spriteName = "Yellow Button";
        }

        if (Player.Current.CurrentGuild.NextGuildRecruit > ServerClock.GetServerNow()) {
          UpdateManager.RegisterCallback(this);
          OnUpdate();
        }
      } else {
        MineriaExtensions.GetChild<UILabel>(guildRecruitPanel, "Label").text = Localization.Get("Guild_WantedAd");
        MineriaExtensions.GetChild<UILabel>(guildRecruitPanel, new object[] {
          "Button",
          "Button Label"
        }).text = Localization.Get("Guild_Wanted");
        MineriaExtensions.GetChild<UISprite>(guildRecruitPanel, "Button").spriteName = "Blue Button";

        if (GetRecruitCooldown() > System.DateTime.UtcNow) {
          UpdateManager.RegisterCallback(this);
          OnUpdate();
        }
      }
    }
  }

  /// <summary>
  /// Order matters here. The draft is stored under the old chatMode before chatMode becomes 0, and
  /// only then is the world draft loaded; swapping these steps would file text under the wrong tab.
  /// </summary>
  void ShowWorldTab() {
    UpdateManager.UnregisterCallback(this);
    PlayerPrefs.SetString("ChatWindow_InputString" + chatMode, chatInput.value);
    chatMode = 0;
    PlayerPrefs.SetInt("ChatWindow_ChatTabInputMode", chatMode);
    chatInput.value = PlayerPrefs.GetString("ChatWindow_InputString" + chatMode, string.Empty);
    ResourceHelper.DestroyAndClear(ref guildRequiredPanel);
    messageList.transform.parent.gameObject.SetActive(true);
    _host.Dialog.AdjustPanelDepth(_host.Dialog.DialogObject);
    messageList.Reset();
    chatBanPanel.SetActive(Player.Current.IsChatBanned);
    tabBar.SelectByKey("World_TabTag");
    // The input and the recruit panel are exclusive: the input shows with world chat on, and the
    // recruit button takes its place with it off.
    chatInputPanel.SetActive(GameSettings2.Current.WorldChatEnabled);
    guildRecruitPanel.SetActive(!GameSettings2.Current.WorldChatEnabled);
    guildHelpButton.SetActive(false);

    // While banned, the list gets no data and the ban countdown runs. When the ban ends, OnUpdate
    // calls this method again, which then takes the else branch and binds WorldChat.
    if (Player.Current.IsChatBanned && GameSettings2.Current.WorldChatEnabled) {
      UpdateManager.RegisterCallback(this);
      OnUpdate();
    } else {
      UpdateRecruitButton();
      messageList.Data = ChatMessage.WorldChat;
      OnWorldChatChanged(this, null);
    }
  }

  /// <summary>
  /// Without a guild, the list is hidden and a GuildRequiredPanel offering the guild hall and my
  /// guild screens fills Content. Otherwise the list shows GuildChat and the guild draft is loaded.
  /// Any earlier GuildRequiredPanel is destroyed first in both branches, so at most one exists.
  /// </summary>
  void ShowGuildTab() {
    UpdateManager.UnregisterCallback(this);
    chatBanPanel.SetActive(false);
    PlayerPrefs.SetString("ChatWindow_InputString" + chatMode, chatInput.value);
    chatMode = 1;
    PlayerPrefs.SetInt("ChatWindow_ChatTabInputMode", chatMode);
    chatInputPanel.SetActive(true);
    guildRecruitPanel.SetActive(false);
    guildHelpButton.SetActive(false);

    if (Player.Current.GuildInfo != null) {
      ResourceHelper.DestroyAndClear(ref guildRequiredPanel);
      messageList.transform.parent.gameObject.SetActive(true);
      _host.Dialog.AdjustPanelDepth(_host.Dialog.DialogObject);
      messageList.Reset();
      messageList.Data = ChatMessage.GuildChat;
      tabBar.SelectByKey("Guild_TabTag");
      OnGuildChatChanged(this, null);
      chatInput.value = PlayerPrefs.GetString("ChatWindow_InputString" + chatMode, string.Empty);
    } else {
      ResourceHelper.DestroyAndClear(ref guildRequiredPanel);
      messageList.transform.parent.gameObject.SetActive(false);
      guildRequiredPanel = new GuildRequiredPanel(DialogObject.GetChild("Content"), OpenGuildHall, OpenMyGuild);
      WidgetLayoutHelper.StretchToParentAnchors(guildRequiredPanel.UIObject);
    }
  }

  /// <summary>
  /// The input panel is hidden on this tab and the guild help button takes its place. The direct
  /// OnGuildHelpChanged call hides the empty label and refreshes the tab count.
  /// </summary>
  void ShowHelpTab() {
    UpdateManager.UnregisterCallback(this);
    chatBanPanel.SetActive(false);
    PlayerPrefs.SetString("ChatWindow_InputString" + chatMode, chatInput.value);
    chatMode = 2;
    PlayerPrefs.SetInt("ChatWindow_ChatTabInputMode", chatMode);
    chatInputPanel.SetActive(false);
    guildRecruitPanel.SetActive(false);
    guildHelpButton.SetActive(true);
    ResourceHelper.DestroyAndClear(ref guildRequiredPanel);
    messageList.transform.parent.gameObject.SetActive(true);
    _host.Dialog.AdjustPanelDepth(_host.Dialog.DialogObject);
    messageList.Reset();
    messageList.Data = ChatMessage.GuildHelp;
    tabBar.SelectByKey("Help_TabTag");
    OnGuildHelpChanged(this, null);
    chatInput.value = PlayerPrefs.GetString("ChatWindow_InputString" + chatMode, string.Empty);
  }

  /// <summary>
  /// Keeps at most one selected message in the displayed list: the clicked one is selected and the
  /// others are cleared.
  /// </summary>
  void OnItemClicked(MessageListItem item) {
    ChatMessage message = item.Data as ChatMessage;

    if (message != null) {
      message.IsSelected = true;
      ObservableList<ChatMessage> messages = messageList.Data as ObservableList<ChatMessage>;

      for (int i = 0; i < messages.Count; i++) {
        if (messages[i].IsSelected && messages[i] != message) messages[i].IsSelected = false;
      }
    }

    if (message != null && message.Sender != null) {
      // Messages without a sender never open the popup. System messages open it only when they
      // split into at least one segment.
      if (!message.IsSystemMessage || message.SplitIntoSegments().Count > 0) {
        // The item's world position becomes a screen point, divided by the manual scale into UI
        // units. Example: a point at (500, 300) with an item of 200x100 gives the rect (400, 250,
        // 200, 100), centered on the item.
        Vector3 screenPosition = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(item.UIObject.transform.position) / AppEnvironment.GetManualScale();
        GuildInviteDialog.Create(new Rect(screenPosition.x - item.Item.width / 2, screenPosition.y - item.Item.height / 2, item.Item.width, item.Item.height), item.Data as ChatMessage, this);
      }
    }
  }

  void PositionTabBar() {
    // Places the tab bar 58 units below the top of the host view, so a view 1080 high gives y =
    // 482.
    tabBar.GetRootObject().transform.localPosition = new Vector3(0, _host.ViewRect.height / 2 - 58.0f, 0);
  }

  /// <summary>
  /// Every item pushed in _InitializeDialog is a ChatTabItem, so the cast holds for any selection.
  /// The selected flag is not read.
  /// </summary>
  void OnTabSelected(NavigationBar bar, TileInfo item, bool selected) {
    ChatTabItem tab = item as ChatTabItem;
    tab.Callback();
  }

  /// <summary>
  /// Stores mode 1 before creating the dialog, so _InitializeDialog activates the guild tab.
  /// </summary>
  public static ChatDialog ShowRedDialog() {
    PlayerPrefs.SetInt("ChatWindow_ChatTabInputMode", 1);
    FullScreenDialog host = FullScreenDialog.ShowRed();
    return ShowInHost(host);
  }

  public static ChatDialog ShowInHost(IHostingDialog host) {
    var dialog = CreateDialog<ChatDialog>(host, "Prefabs/UI/Dialogs/Chat/ChatDialog");
    host.HostDialog(dialog);
    return dialog;
  }

  /// <summary>
  /// Flips GameSettings.isOfflineMode, which this dialog shows as the translation toggle state. It
  /// then redraws the knob and clears the translation cache of each guild chat message.
  /// </summary>
  void OnTranslationClicked(GameObject button) {
    GameSettings.isOfflineMode = !GameSettings.isOfflineMode;
    UpdateToggleSwitch(translationButton, GameSettings.isOfflineMode);

    for (int i = 0; i < ChatMessage.GuildChat.Count; i++) {
      ChatMessage.GuildChat[i].ClearTranslationCache();
    }
  }

  /// <summary>
  /// Guild members post a guild recruit message (kind 6), gated by permission 64, the guild's
  /// server-time cooldown and JoinType. Players without a guild post a personal ad (kind 5), gated
  /// by the PlayerPrefs cooldown. When GuildInfo is set but CurrentGuild is null, nothing happens.
  /// </summary>
  void OnRecruitClicked(GameObject button) {
    if (Player.Current.GuildInfo != null) {
      if (Player.Current.HasGuildPermission(64)) {
        if (Player.Current.CurrentGuild != null) {
          if (Player.Current.CurrentGuild.NextGuildRecruit <= ServerClock.GetServerNow()) {
            if (Player.Current.CurrentGuild.JoinType == 2) {
              MessageDialog2.ShowNotice(Localization.Get("Error_GuildRecruitDisabled"));
            } else {
              {
                ChatMessage message = AddLocalMessage(TextHelper.FormatLocalized("PVP_Guild_Recruit", new object[] { Player.Current.GuildInfo.GuildName }), 6, ChatMessage.WorldChat);
                new PlayerActionRequest2().WithRequest(new LookupRequest() {
                  secondText = message.Message,
                  firstText = message.ID
                }).SetDeferredHandler((response, socket) => {
                  switch (response.StatusCode) {
                    case 0:
                      // On success, the next recruit time is set 60 seconds after server now;
                      // UpdateRecruitButton then finds it in the future and starts the countdown.
                      // Status codes other than 0 and 2806 are ignored.
                      Player.Current.CurrentGuild.NextGuildRecruit = ServerClock.GetServerNow().AddSeconds(60);
                      UpdateRecruitButton();
                      break;
                    case 2806:
                      MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_RECRUIT_COOLDOWN);
                      break;
                  }
                }
              );
              }
            }
          } else {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_RECRUIT_COOLDOWN);
          }
        }
      } else {
        MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_NO_PERMISSION);
      }
    } else if (GetRecruitCooldown() <= System.DateTime.UtcNow) {
        var message = AddLocalMessage(TextHelper.FormatLocalized("Do you want to be recruited to any guild? If you wish to recruit a guild member, please type their SH Username into the chat box.", new object[] { Player.Current.Name }), 5, ChatMessage.WorldChat);
        new LookupNetTask().WithRequest(new LookupRequest() {
            secondText = message.Message,
            firstText = message.ID
          }).SetDeferredHandler((response, socket) => {
            switch (response.StatusCode) {
              case 0:
                // Going through SetRecruitCooldown writes PlayerPrefs, so the 60-second wait holds
                // across sessions.
                SetRecruitCooldown(ServerClock.GetServerNow().SecondsLater(60));
                UpdateRecruitButton();
                break;
              case 2806:
                MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_RECRUIT_COOLDOWN);
                break;
            }
          }
        );
      } else {
        MessageDialog2.ShowErrorCode(ServerError.ERROR_GUILD_RECRUIT_COOLDOWN);
      }
  }

  void OnSendClicked(GameObject button) {
    SendChatMessage();
  }

  /// <summary>
  /// Suspends idle handling while the input has focus and resumes it on deselect. It is static, so
  /// the cached delegate holds no dialog instance.
  /// </summary>
  static void OnInputSelect(GameObject input, bool selected) {
    ApplicationEvent.SetIdleSuspended(selected);
  }

  /// <summary>
  /// Each tab bar refresh returns the message scroll view to its start and keeps it within bounds.
  /// </summary>
  void OnNavigationRefresh(object sender, EventArgs e) {
    UIScrollView scrollView = DialogObject.GetChild<UIScrollView>("Content/Panel/Scroll View");
    scrollView.ResetPosition();
    scrollView.RestrictWithinBounds(true);
  }

  void SelectWorldTab() {
    ShowWorldTab();
  }

  void SelectGuildTab() {
    ShowGuildTab();
  }

  void SelectHelpTab() {
    ShowHelpTab();
  }

  /// <summary>
  /// Callback handed to GuildRequiredPanel; this one and OpenMyGuild open GuildDialog in this host
  /// with different keys.
  /// </summary>
  void OpenGuildHall() {
    GuildDialog.Show(_host, null, "GuildChat_GuildHall");
  }

  void OpenMyGuild() {
    GuildDialog.Show(_host, null, "GuildChat_MyGuild");
  }

  sealed class ChatTabItem : TileInfo {
    public Action Callback;
  }
}

/// <summary>
/// Popup anchored to a map cell. HomeButton opens army details, AttackButton opens the guild mark
/// dialog and MarchButton saves a bookmark.
/// </summary>
public sealed class MapCellDialog4 : AnchoredPopupDialog {
  /// <summary>
  /// Cached so every popup passes the same delegate as the AttackButton OnFound hook.
  /// </summary>
  static ValueCallback<GameObject> attackButtonFoundHandler;

  /// <summary>
  /// The int cast truncates toward zero, so a center of (12.7, -3.4) gives PosX 12 and PosY -3.
  /// flags is the index the popup was created with.
  /// </summary>
  MapBookmark CreateBookmark(MapCell cell, int flags) {
    return new MapBookmark() {
      Flags = flags,
      Description = cell.NameWithRegion,
      ContinentCode = cell.Continent.Id,
      PosX = (int) cell.Center.x,
      PosY = (int) cell.Center.y
    };
  }

  void OpenArmyDetails(MapCell cell, int flags) {
    UIDialog.ClearLightDismissDialogs();
    ArmyDetailsDialog.ShowDetails(CreateBookmark(cell, flags));
  }

  /// <summary>
  /// Opens the guild mark input for the cell's continent (the button is grayed without a guild).
  /// </summary>
  void OpenGuildMarkDialog(MapCell cell) {
    UIDialog.ClearLightDismissDialogs();
    GuildMarkDialog.Create(cell.Continent);
  }

  /// <summary>
  /// Saves the cell as a mark with request 1002, the add of the mark requests (1000 update, 1001
  /// delete); the mark the server returns joins the player's marks.
  /// </summary>
  void AddBookmark(MapCell cell, int flags) {
    UIDialog.ClearLightDismissDialogs();
    // Acts only when the response succeeds and carries a payload; any other reply leaves the marks
    // unchanged and shows nothing.
    new LordInfoRequest2().WithRequest(new ContinentRequest { Payload = CreateBookmark(cell, flags) }).SetDeferredHandler((response, socket) => {
      if (BaseResponse.SUCCESS(response) && response.Payload != null) {
        Player.Current.Marks.marks.Add(response.Payload);
        Player.Current.Marks.Refresh();
      }
    });
  }

  protected void _InitializeDialog(Rect anchor, MapCell cell, int index) {
    _backgroundMode = BackgroundMode.LightDismiss;
    _fullScreenEffect = FullScreenEffect.Disabled;
    SetMessage(Localization.Get("AreaInformationTitle"));
    var buttons = new List<ButtonSpec>() {
      new ButtonSpec() {
        ObjectPath = "HomeButton",
        OnPressed = () => OpenArmyDetails(cell, index)
      }, new ButtonSpec() {
        ObjectPath = "AttackButton",
        OnPressed = () => OpenGuildMarkDialog(cell),
        OnFound = attackButtonFoundHandler ?? (attackButtonFoundHandler = new ValueCallback<GameObject>(GrayOutWithoutGuild))
      }, new ButtonSpec() {
        ObjectPath = "MarchButton",
        OnPressed = () => AddBookmark(cell, index)
      }
    };
    LayoutPopup(anchor, CreateButtons(DialogObject, buttons.ToArray()), 16, 12, 20, 6, ArrowSide.BottomLeft);
  }

  /// <summary>
  /// Parented to the game view root rather than to a hosting dialog. The anchor, cell and index are
  /// passed on to _InitializeDialog.
  /// </summary>
  public static MapCellDialog4 CreateCellDialog(Rect anchor, MapCell cell, int index) {
    return CreateDialog<MapCellDialog4>(GameViewHelper.GetRootObject(), "Prefabs/UI/Dialogs/Map/MapCellDialog", anchor, cell, index);
  }

  /// <summary>
  /// Runs when the AttackButton is found and grays it out for players without a guild.
  /// </summary>
  static void GrayOutWithoutGuild(GameObject button) {
    if (Player.Current.GuildInfo == null) MineriaExtensions.Grayscale(button, true);
  }
}

/// <summary>
/// Serialized record whose fields are stored under the one-letter keys A to D.
/// </summary>
public sealed class RecordBundle {
  [StringKey("A")]
  public string Name;
  [StringKey("B")]
  public string Code;
  [StringKey("C")]
  public string Tag;
  [StringKey("D")]
  public DateTime[] Times;
}

/// <summary>
/// Persistent single instance: Current loads it from the CampaignConfig store on first use, and
/// assigning it saves it back.
/// </summary>
public sealed class CatalogData {
  [StringKey("A")]
  public string Version;
  [StringKey("B")]
  public MaintenanceInfo[] Entries;
  [Singleton]
  static CatalogData current;

  /// <summary>
  /// Linear search by name that returns the first match. It returns null when the data, its entries
  /// or a match is missing. Reading Current here may trigger the load.
  /// </summary>
  public static MaintenanceInfo FindEntry(string id) {
    MaintenanceInfo result = null;

    if (Current != null && Current.Entries != null) {
      for (int i = 0; i < Current.Entries.Length; i++) {
        if (Current.Entries[i].name == id) {
          result = Current.Entries[i];
          break;
        }
      }
    }

    return result;
  }

  [Singleton]
  public static CatalogData Current {
    get {
      // Loaded lazily. If the load yields null, each later read tries again.
      if (current == null) current = AppEnvironment.LoadPersistent<CatalogData>("CampaignConfig");
      return current;
    }
    set {
      // Null assignments are ignored, so this setter never clears the cached or stored data.
      if (value != null) {
        current = value;
        AppEnvironment.SavePersistent(current, "CampaignConfig");
      }
    }
  }
}

/// <summary>
/// Binds request id 906 and the path Chat/Send to its request and response types; the next two
/// classes do the same for their ids and paths.
/// </summary>
public sealed class ApiRequest906 : ServerRequest<ProfileUpdateRequest, PlayerSyncResponse> {
  public ApiRequest906() : base(906, "Chat/Send") {}
}

public sealed class ApiRequest806 : ServerRequest<MailActionRequest, ArmyListResponse> {
  public ApiRequest806() : base(806, "Ad/GetOfferWall") {}
}

public sealed class ApiRequest127 : ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask> {
  public ApiRequest127() : base(127, "Ad/GetUnityAdsOptions") {}
}


/// <summary>
/// Marker attribute with no members, used here on CatalogData's current field and Current property.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public sealed class SingletonAttribute : Attribute {}

[System.Runtime.InteropServices.Guid("ebc25cf6-9120-4283-b972-0e5520d0000E")]
public sealed class GameException2 : Exception {
  public GameException2() {}

  public GameException2(string message) : base(message) {}
}

/// <summary>
/// Store product fields mapped from camelCase keys; the price is kept as a string beside its
/// formatted form.
/// </summary>
public sealed class StoreProductInfo {
  [StringKey("productId")]
  public string ProductId;
  [StringKey("currency")]
  public string Currency;
  [StringKey("price")]
  public string Price;
  [StringKey("formattedPrice")]
  public string FormattedPrice;
}

public sealed class TrainingCancelButton : ClickableControl {
  public TrainingCancelButton(GameObject root, BuildingDialog dialog) : base("VANGUARD_DIGHT", root, dialog) {}

  protected override bool CanActivate() {
    // This is true only with source data present and not upgrading, and with BuildingType equal to 7 or 8.
    return GetSourceData() != null && ResolveTarget().state == CityBase.CityState.Normal && !GetSourceData().IsUpgrading && (GetSourceData().BuildingType == 7L || GetSourceData().BuildingType == 8L);
  }

  /// <summary>
  /// With no troops in training, light-dismiss dialogs are cleared and the training dialog is
  /// created directly. With troops training, the dialog is passed to the controller's ShowDialog
  /// instead.
  /// </summary>
  protected override void OnActivated() {
    if (GetSourceData().TotalTroopsInTraining == 0) {
      UIDialog.ClearLightDismissDialogs();
      TroopTrainingDialog2.Create(ResolveTarget(), GetSourceData());
    } else {
      controller.ShowDialog(TroopTrainingDialog2.Create(ResolveTarget(), GetSourceData()));
    }
  }

}
