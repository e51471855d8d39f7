/*
 * Row view for a virtualized chat list. It binds one ChatMessage, follows its property changes and
 * lays the row out according to the message Kind. Setting Data unsubscribes from the old value,
 * subscribes to the new one and redraws; disposing sets Data to null so the handler is removed.
 * OnDataChangedInternal sizes the message label and toggles the invite, time and battle-report
 * groups. MeasureSize runs only that layout step, so the list can measure a row without a full
 * refresh. OnDataChanged adds help state, report details, review availability, sender info,
 * portrait or guild emblem, and the selection sprite; clicks go to the constructor's callback.
 */
using System;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;
using UnityEngine;
using Component = UnityEngine.Component;

public sealed class MessageListItem : UIControl, IVirtualizedListItem2
{
    // Fields
    private object mData;
    private int mIndex;
    private int mTotal;
    private UIWidget mItemContainer;
    private UIButton mBtnOK;
    private LordNameplate mNameplate;
    private UILabel mTime;
    private UILabel mMessage;
    private UISprite mMessageBG;
    private UISprite mInviteExpressionGroup;
    private UIPrefabLoader mPortrait;
    private UIWidget mBattleReportGroup;
    private UILabel mBattleReportResult;
    private UILabel mBattleReportHeadCount;
    private UISprite mBattleReportType;
    private UISprite mReviewButton;
    private UIWidget mEmblemContainer;
    private EmblemView mEmblem;
    private bool mIsInvite;
    private bool mWantToReview;
    private int mWidthOverride;

    // Methods
    #region IVirtualizedListItem2 implementation

    public void MeasureSize(object data)
    {
        // Layout only: no subscription, translation request, sender or report details. Data that
        // isn't a ChatMessage leaves the row as it was.
        ChatMessage a = data as ChatMessage;
        if (a != null)
        {
            this.OnDataChangedInternal(a);
        }
    }

    #endregion

    public MessageListItem(GameObject itemObject, ValueCallback<MessageListItem> callback) : base(itemObject)
    {
        // The closure captures the callback and this row, so the click listener can hand the row
        // back to the list.
        ItemClickClosure closure = new ItemClickClosure();
        closure.Callback = callback;
        closure.Owner = this;
        mItemContainer = UIObject.GetComponent<UIWidget>();
        // Children are looked up by name, so the item prefab must contain each of these names.
        mBtnOK = UIObject.GetChild<UIButton>("OK");
        mNameplate = new LordNameplate(UIObject.GetChild("Player Info"));
        mTime = UIObject.GetChild<UILabel>("Time");
        mMessage = UIObject.GetChild<UILabel>("Message");
        mMessageBG = UIObject.GetChild<UISprite>("Message BG");
        mInviteExpressionGroup = UIObject.GetChild<UISprite>("Invite");
        mPortrait = UIObject.GetChild<UIPrefabLoader>("Portrait");
        mBattleReportGroup = UIObject.GetChild<UIWidget>("Battle Report");
        mBattleReportResult = mBattleReportGroup.GetChild<UILabel>("Result");
        mBattleReportHeadCount = mBattleReportGroup.GetChild<UILabel>("Head Count");
        mBattleReportType = mBattleReportGroup.GetChild<UISprite>("Type");
        mReviewButton = UIObject.GetChild<UISprite>("Review");
        mEmblemContainer = UIObject.GetChild<UIWidget>("Emblem");
        // Built once here; OnDataChanged creates another only if this one is null.
        mEmblem = new EmblemView(mEmblemContainer.gameObject);
        UIObject.GetEventListener().onClick = closure.OnClick;
    }

    public UIWidget Item
    {
        // Methods
        get
        {
            return this.mItemContainer;
        }
    }

    public object Data
    {
        // Methods
        get
        {
            return this.mData;
        }
        set
        {
            // Reference comparison: assigning the same object again does nothing, so a redraw of
            // unchanged data needs a property change or a Width assignment.
            if (this.mData != value)
            {
                // Order matters. The handler must leave the old object before mData is replaced,
                // or it would stay attached to a message this row no longer shows.
                this.UnsubscribeData();
                this.mData = value;
                this.SubscribeData();
                this.OnDataChanged();
            }
        }
    }

    public int Index
    {
        // Methods
        get
        {
            return this.mIndex;
        }
        set
        {
            // Any change restores the default button sprites, which drops the selected look until
            // OnDataChanged runs again.
            if (this.mIndex != value)
            {
                this.mIndex = value;
                this.ResetButtonSprites();
            }
        }
    }

    public int Total
    {
        // Methods
        get
        {
            return this.mTotal;
        }
        set
        {
            if (this.mTotal != value)
            {
                this.mTotal = value;
                this.ResetButtonSprites();
            }
        }
    }

    public int Width
    {
        // Methods
        get
        {
            // The getter reports the OK button widget's width, not the override stored by the
            // setter.
            return ((UIWidget)((Component)this.mBtnOK).GetComponent<UIWidget>()).width;
        }
        set
        {
            // The stored width feeds the label width maths in OnDataChangedInternal; the redraw
            // follows at once.
            this.mWidthOverride = value;
            this.OnDataChanged();
        }
    }

    public int Height
    {
        // Methods
        get
        {
            return ((UIWidget)((Component)this.mBtnOK).GetComponent<UIWidget>()).height;
        }
        set
        {
        }
    }

    // Methods
    protected override void _DisposeInternal()
    {
        // Goes through the Data setter, so the property-changed handler is removed before the base
        // dispose.
        this.Data = null;
        base._DisposeInternal();
    }

    private void SubscribeData()
    {
        // Only ObservableEntity data raises change notifications; other objects are drawn on
        // assignment and not followed.
        ObservableEntity observableEntity = this.mData as ObservableEntity;
        if (observableEntity != null)
        {
            observableEntity.PropertyChanged += new PropertyChangedEventHandler(this.OnDataPropertyChanged);
        }
    }

    private void UnsubscribeData()
    {
        ObservableEntity observableEntity = this.mData as ObservableEntity;
        if (observableEntity != null)
        {
            observableEntity.PropertyChanged -= new PropertyChangedEventHandler(this.OnDataPropertyChanged);
        }
    }

    private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs args)
    {
        this.OnDataChanged();
    }

    private void OnReviewClicked()
    {
        ChatMessage message = this.mData as ChatMessage;
        if (message != null)
        {
            // Converts the review button's world position to screen pixels, then divides by the
            // manual scale.
            Vector3 vector = ((Component)UICamera.current).GetComponent<Camera>().WorldToScreenPoint(((Component)this.mReviewButton).transform.position) / AppEnvironment.GetManualScale();
            // The rect is centred on the button: a centre of (400, 300) with an 80x40 button gives
            // (360, 280, 80, 40). Half sizes use integer division.
            ReportDialog3.Create(new Rect(vector.x - ((UIWidget)this.mReviewButton).width / 2, vector.y - ((UIWidget)this.mReviewButton).height / 2, (float)((UIWidget)this.mReviewButton).width, (float)((UIWidget)this.mReviewButton).height), message);
        }
    }

    private void OnHelpClicked()
    {
        // Kinds 1 and 2 follow the same steps: show a localized message with the sender's name,
        // record the current player as a helper, redraw, refresh guild help and send a request
        // keyed by the message ID. They differ only in the text and the request type; other kinds
        // do nothing.
        if (this.mIsInvite)
        {
            ChatMessage message = this.mData as ChatMessage;
            if (message != null)
            {
                switch (message.Kind)
                {
                case 1:
                    MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.igx(-474632880), new object[]
                    {
                        message.Sender.Name
                    }));
                    // Recorded before OnDataChanged re-evaluates mIsInvite, which checks HasHelper
                    // for the current player.
                    message.AddHelpReceiver(Player.Current.Id);
                    this.OnDataChanged();
                    ChatMessage.RefreshGuildHelp();
                    new BgcRequest().WithRequest(new LookupRequest() { firstText = message.ID });
                    break;
                case 2:
                    MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.igx(-474632910), new object[]
                    {
                        message.Sender.Name
                    }));
                    message.AddHelpReceiver(Player.Current.Id);
                    this.OnDataChanged();
                    ChatMessage.RefreshGuildHelp();
                    new ProfileRequest().WithRequest(new LookupRequest() { firstText = message.ID });
                    break;
                }
            }
        }
        else
        {
            ChatMessage message = this.mData as ChatMessage;
            // Outside the invite state, a message is shown only when the current player sent this
            // message.
            if (message != null && message.Sender != null && message.Sender.UserID == Player.Current.Id)
            {
                MessageDialog2.ShowMessage(TextHelper.FormatLocalized(StringTable.igx(-474632932), new object[0]));
            }
        }
    }

    private void ResetButtonSprites()
    {
        // Default look: normal and hover share one sprite, pressed and disabled another.
        // OnDataChanged copies the pressed sprite into normal and hover to mark a selected row.
        this.mBtnOK.normalSprite = this.mBtnOK.hoverSprite = StringTable.igx(-474632732);
        this.mBtnOK.pressedSprite = this.mBtnOK.disabledSprite = StringTable.igx(-474632763);
    }
    
    private void OnDataChanged()
    {
        ChatMessage data = this.mData as ChatMessage;
        if (data != null)
        {
            // DisableChatTranslation also covers the general DisableTranslation flag, so either
            // setting blocks the request.
            if (GameSettings.isOfflineMode &&
                !GameSettings2.Current.DisableChatTranslation &&
                data.IsGuildChatEntry &&
                !data.IsTranslated)
            {
                data.RequestTranslation();
            }
            
            // Layout runs first because it sets which groups are active, and the activeSelf checks
            // for grayscale below depend on that.
            this.OnDataChangedInternal(data);
            // Both flags are cleared on every redraw and set again only by the matching Kind
            // branch, so a reused row doesn't carry a stale state from another message.
            this.mIsInvite = false;
            this.mWantToReview = false;
            switch (data.Kind)
            {
                case 0:
                    break;
                case 1:
                case 2:
                {
                    HelpStatus helpInfo = data.HelpInfo;
                    if (helpInfo != null)
                    {
                        UILabel child = ((MonoBehaviour)this.mInviteExpressionGroup).GetChild<UILabel>(new object[] { StringTable.igx(-474622759) });
                        UILocalize child2 = ((MonoBehaviour)this.mInviteExpressionGroup).GetChild<UILocalize>(new object[] { StringTable.igx(-474624785) });
                        // Help is open while LastHelpTime is still ahead of server time and
                        // received help is below capacity. The label then shows a count such as 3
                        // of 5 and the caption moves up to 24.
                        if (helpInfo.LastHelpTime > ServerClock.GetServerNow() && helpInfo.HelpReceived < helpInfo.Capacity)
                        {
                            ((Component)child).gameObject.SetActive(true);
                            child.text = string.Format(StringTable.igx(-474632796), (object)helpInfo.HelpReceived, (object)helpInfo.Capacity);
                            child2.key = StringTable.igx(-474632780);
                            ((Component)child2).transform.localPosition = new Vector3(0f, 24f, 0f);
                            // This flag decides the gray-out below and what OnHelpClicked does. It
                            // needs a sender other than the current player, room left, and no help
                            // from the current player yet.
                            this.mIsInvite = data.Sender != null && data.Sender.UserID != Player.Current.Id && helpInfo.HelpReceived < helpInfo.Capacity && !helpInfo.HasHelper(Player.Current.Id);
                        }
                        else
                        {
                            ((Component)child).gameObject.SetActive(false);
                            child2.key = StringTable.igx(-474635045);
                            ((Component)child2).transform.localPosition = new Vector3(0f, 4f, 0f);
                        }
                        ((Component)child2).SendMessage(StringTable.igx(-474635095));
                    }
                    break;
                }
                case 4:
                {
                    ChatReportInfo reportInfo = data.ReportInfo;
                    if (reportInfo != null)
                    {
                        // Count selects both the result text and its colour.
                        this.mBattleReportResult.text = BattleReport.GetBattleTypeName(reportInfo.Count);
                        ((UIWidget)this.mBattleReportResult).color = BattleReport.GetResultColor(reportInfo.Count);
                        // Head count comes from Limit when Tier equals 1, otherwise from Bytes.
                        this.mBattleReportHeadCount.text = string.Format(StringTable.igx(-474630258), (object)((reportInfo.Tier == 1) ? reportInfo.Limit : reportInfo.Bytes));
                        this.mBattleReportType.spriteName = BattleReport.GetPointsIcon(reportInfo.Tier);
                        // A report stays reviewable for ReportRetentionDays after its Timestamp:
                        // with the default 3, a 2-day-old report is reviewable and a 4-day-old one
                        // is greyed.
                        this.mWantToReview = reportInfo.Timestamp.AddDays((double)((float)GameSettings2.Current.ReportRetentionDays)) > ServerClock.GetServerNow();
                    }
                    break;
                }
            }
            // Grayscale is applied only to visible groups; a hidden group keeps whatever tint it
            // had.
            if (((Component)this.mReviewButton).gameObject.activeSelf)
            {
                MineriaExtensions.Grayscale(((Component)this.mReviewButton).gameObject, !this.mWantToReview);
            }
            if (((Component)this.mInviteExpressionGroup).gameObject.activeSelf)
            {
                MineriaExtensions.Grayscale(((Component)this.mInviteExpressionGroup).gameObject, !this.mIsInvite);
            }
            this.mNameplate.SetLordInfo(data.Sender);
            this.mPortrait.Prefab = data.Sender.PortraitPrefab;
            // Time since SentAt on the server clock, formatted as a duration and inserted into a
            // localized template.
            this.mTime.text = string.Format(Localization.Get(StringTable.igx(-474632806)), (object)TextHelper.FormatDuration(ServerClock.GetServerNow() - data.SentAt));
            // Kind 6 shows the sender's guild emblem in place of the portrait; every other kind
            // shows the portrait and hides the emblem.
            if (data.Kind == 6)
            {
                ((Component)this.mPortrait).gameObject.SetActive(false);
                ((Component)this.mEmblemContainer).gameObject.SetActive(true);
                if (this.mEmblem == null)
                {
                    this.mEmblem = new EmblemView(((Component)this.mEmblemContainer).gameObject);
                }
                // Without guild info, the emblem view keeps whatever emblem it showed before.
                if (data.Sender.GuildInfo != null)
                {
                    this.mEmblem.SetEmblem(Emblem.FromPacked(data.Sender.GuildInfo.CoA));
                }
            }
            else
            {
                ((Component)this.mPortrait).gameObject.SetActive(true);
                ((Component)this.mEmblemContainer).gameObject.SetActive(false);
            }
            // The selection look is applied last, so it overrides the sprite reset that Index and
            // Total changes perform.
            if (data.IsSelected)
            {
                this.mBtnOK.normalSprite = this.mBtnOK.hoverSprite = this.mBtnOK.pressedSprite;
            }
            else
            {
                this.ResetButtonSprites();
            }
        }
    }
    
    private void OnDataChangedInternal(ChatMessage a)
    {
        // Label width is mWidthOverride minus the fixed space, divided by the label's x scale.
        // With an override of 1000 at scale 1: kinds 0, 5 and 6 get 732, invites 500 (232 more for
        // the help group), battle reports 352 (380 more). The background's right anchor offset
        // grows by the same amounts: 42, 274 and 422. Other Kind values skip the switch and keep
        // the previous layout but still get their text.
        switch (a.Kind)
        {
            case 0:
            case 5:
            case 6:
                ((UIWidget)this.mMessage).width = (int)((float)(this.mWidthOverride - 268) / ((Component)this.mMessage).transform.localScale.x);
                ((UIRect)this.mMessageBG).rightAnchor.Set(1f, 42f);
                ((Component)this.mInviteExpressionGroup).gameObject.SetActive(false);
                ((Component)this.mTime).gameObject.SetActive(true);
                ((Component)this.mBattleReportGroup).gameObject.SetActive(false);
                break;
            case 1:
            case 2:
                ((UIWidget)this.mMessage).width = (int)((float)(this.mWidthOverride - 268 - 232) / ((Component)this.mMessage).transform.localScale.x);
                ((UIRect)this.mMessageBG).rightAnchor.Set(1f, 274f);
                ((Component)this.mInviteExpressionGroup).gameObject.SetActive(true);
                ((Component)this.mTime).gameObject.SetActive(false);
                ((Component)this.mBattleReportGroup).gameObject.SetActive(false);
                break;
            case 4:
                ((UIWidget)this.mMessage).width = (int)((float)(this.mWidthOverride - 268 - 380) / ((Component)this.mMessage).transform.localScale.x);
                ((UIRect)this.mMessageBG).rightAnchor.Set(1f, 422f);
                ((Component)this.mInviteExpressionGroup).gameObject.SetActive(false);
                ((Component)this.mTime).gameObject.SetActive(true);
                ((Component)this.mBattleReportGroup).gameObject.SetActive(true);
                break;
        }
        // Text is set after the width, so it wraps to the new label width.
        this.mMessage.text = a.DisplayMessage;
        NGUITools.UpdateWidgetCollider(this.UIObject, false);
        NGUITools.UpdateWidgetCollider(this.UIObject, false);
        // The row's Item widget takes the OK button's size, which is also what Width and Height
        // report to the list.
        UIWidget component = ((Component)this.mBtnOK).GetComponent<UIWidget>();
        ((UIWidget)this.Item).width = ((UIWidget)component).width;
        ((UIWidget)this.Item).height = ((UIWidget)component).height;
    }

    private sealed class ItemClickClosure
    {
        // Fields
        internal ValueCallback<MessageListItem> Callback;
        internal MessageListItem Owner;

        internal void OnClick(GameObject go)
        {
            // The callback receives the row itself, not the clicked GameObject.
            Callback(Owner);
        }
    }
}
