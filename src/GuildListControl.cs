/*
 * A panel in the guild dialog that lists either guild members or join requests; the mode is fixed
 * at construction. The constructor sizes the background to the screen, binds an observable player
 * list to a virtualized list view, subscribes to guild changes and starts the first load. A load
 * sets the header and sends a mode-specific request with the guild ID. A successful reply replaces
 * the list and toggles the loading indicator and the empty notice. Tapping an item makes it the
 * only selected player and opens a popup placed over it.
 */
using System;
using Mineria.GUI;
using UnityEngine;
using SH.GUI.Dialog;
using Mineria.Data;

public sealed class GuildListControl : UIControl
{

    #region Enums

    /// <summary>
    /// An enumeration of the types of Views that can be shown in this panel.
    /// </summary>
    public enum GuildListMode
    {
        /// <summary>
        /// Guild members are displayed.
        /// </summary>
        Members,
        /// <summary>
        /// Requests to join the guild are displayed.
        /// </summary>
        MemberRequest
    }

    #endregion Enums

    #region Fields

    /// <summary>
    /// The parent cast to GuildDialog; it is null for any other parent type and is passed on to the
    /// popups.
    /// </summary>
    private GuildDialog vDialog;
    private VirtualizedListView vList;
    private UILabel vNotificationLbl;
    private UILabel vHeaderLbl;
    private UISprite vLoadingIndicator;
    /// <summary>
    /// Set once. It picks the header, the request, the tap callback and the empty-list text.
    /// </summary>
    private GuildListMode vViewType;
    /// <summary>
    /// The collection bound to the list view; each successful load replaces its contents.
    /// </summary>
    private ObservableList<Player> vData;

    #endregion Fields

    #region Constructors

    /// <summary>
    ///  Creates a new GuildListControl.
    /// </summary>
    /// <param name="pObject">The GameObject to use as a UIObject.</param>
    /// <param name="pParent">The parent of this object.</param>
    /// <param name="pViewType">The kind of list to show.</param>
    public GuildListControl(GameObject pObject, UIDialog pParent, GuildListMode pViewType)
        : base("Control.Guild.Members&Relations", pObject)
    {
        this.vDialog = pParent as GuildDialog;

        // Receive updates regarding events related to Guilds.
        Player.Current.CurrentGuild.PropertyChanged += this.HandleGuildPropertyChanged;

        Vector2 lScreenDim = AppEnvironment.GetManualScreenSize();

        UIWidget lBackground = this.UIObject.GetChild<UIWidget>("Background");
        // The width follows the screen, e.g. a width of 1920 gives 1920 - 580 = 1340.
        lBackground.width = (int)(lScreenDim.x - 580);
        // A height of 1080 gives (1080 - 128) / 2 - 156 = 320.
        lBackground.transform.localPosition = new Vector3(0.0f, (lScreenDim.y - 128.0f) / 2.0f - 156.0f, 0.0f);

        this.vViewType = pViewType;
        this.vData = new ObservableList<Player>();

        this.vList = this.UIObject.GetChild<VirtualizedListView>("MiniHeroListCtrl", "Background");
        // There is no default case, so any other mode leaves the factory unset.
        switch (this.vViewType)
        {
            case GuildListMode.Members:
                this.vList.Factory = new ListItemFactory7(this._SelectMember);
                break;
            case GuildListMode.MemberRequest:
                this.vList.Factory = new ListItemFactory7(this._SelectMemberRequest);
                break;
        }

        this.vList.Data = this.vData;

        this.vLoadingIndicator = this.vList.GetChild<UISprite>("LoadingIndicator");
        this.vNotificationLbl = this.vList.GetChild<UILabel>("NotificationLbl");
        this.vHeaderLbl = this.UIObject.GetChild<UILabel>("HeaderLbl", "Text");
        // Initial load. It must come after vHeaderLbl is looked up, because the load writes the
        // header text.
        this.HandleGuildPropertyChanged();
    }

    /// <summary>
    /// Handles changes to the state of the Guild.
    /// </summary>
    private void HandleGuildPropertyChanged(object pSender, System.ComponentModel.PropertyChangedEventArgs pArgs)
    {
        // Wraps the changed property names so single names can be tested.
        PropertyNameCollection lNames = new PropertyNameCollection(pArgs);

        switch (this.vViewType)
        {
            case GuildListMode.Members:
                // Members mode reloads only when the guild info changes, and request mode only
                // when the requests change.
                if (lNames.Contains(PlayerGuild.iCURRENT_GUILDINFO))
                {
                    this.HandleGuildPropertyChanged();
                }
                break;

            case GuildListMode.MemberRequest:
                if (lNames.Contains(PlayerGuild.iCURRENT_GUILDREQUESTS))
                {
                    this.HandleGuildPropertyChanged();
                }
                break;
        }
    }

    /// <summary>
    /// Reloads the list for the current view.
    /// </summary>
    private void HandleGuildPropertyChanged()
    {
        // Both modes send a ProfileUpdateRequest whose Build is the guild ID. They differ only in
        // the request type and the deferred handler.
        switch (this.vViewType)
        {
            case GuildListMode.Members:
                this.vHeaderLbl.text = Localization.Get("Guild Members");

                new ResourceLoadRequest().WithRequest(new ProfileUpdateRequest()
                {
                    Build = Player.Current.GuildInfo.GuildID
                }).SetDeferredHandler(this.HandleFetchGuildMembers);
                break;
            case GuildListMode.MemberRequest:
                this.vHeaderLbl.text = Localization.Get("Guild Requests");

                new ApiRequest906().WithRequest(new ProfileUpdateRequest()
                {
                    Build = Player.Current.GuildInfo.GuildID
                }).SetDeferredHandler(this.HandleFetchGuildRequests);
                break;
        }
    }

    protected override void _DisposeInternal()
    {
        // Unsubscribing stops guild changes from reloading a disposed control. Replies that are
        // already pending can still arrive, which is what the _isDisposed check guards against.
        Player.Current.CurrentGuild.PropertyChanged -= HandleGuildPropertyChanged;

        ResourceHelper.DestroyAndClear(ref this.vList);

        base._DisposeInternal();
    }

    #endregion Constructors

    /// <summary>
    /// Marks the tapped player selected and clears the flag on every other entry, so at most one
    /// stays selected. The popup opens even when Data is not a Player.
    /// </summary>
    private void _SelectMember(LordListItem pListItem)
    {
        Player lSelectedItem = pListItem.Data as Player;

        if (lSelectedItem != null)
        {
            lSelectedItem.IsSelected = true;

            for (int i = 0; i < this.vData.Count; i++)
            {
                if (this.vData[i].IsSelected && this.vData[i] != lSelectedItem)
                {
                    this.vData[i].IsSelected = false;
                }
            }
        }

        // Converts the item's world position to screen pixels, then divides by the manual scale to
        // get UI units.
        Vector3 pos = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(pListItem.UIObject.transform.position) / AppEnvironment.GetManualScale();
        // The rect is centred on the item, e.g. centre x 500 and width 200 give a left edge of
        // 400.
        PlayerPopupMenu.Show(new Rect(pos.x - pListItem.Item.width / 2, pos.y - pListItem.Item.height / 2, pListItem.Item.width, pListItem.Item.height), pListItem.Data as Player, this.vDialog);
    }

    /// <summary>
    /// Uses the same selection and placement steps as _SelectMember, but opens GuildMemberDialog2.
    /// </summary>
    private void _SelectMemberRequest(LordListItem pListItem)
    {
        Player lSelectedItem = pListItem.Data as Player;

        if (lSelectedItem != null)
        {
            lSelectedItem.IsSelected = true;

            for (int i = 0; i < this.vData.Count; i++)
            {
                if (this.vData[i].IsSelected && this.vData[i] != lSelectedItem)
                {
                    this.vData[i].IsSelected = false;
                }
            }
        }

        Vector3 pos = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(pListItem.UIObject.transform.position) / AppEnvironment.GetManualScale();

        GuildMemberDialog2.Create(new Rect(pos.x - pListItem.Item.width / 2, pos.y - pListItem.Item.height / 2, pListItem.Item.width, pListItem.Item.height), pListItem.Data as Player, this.vDialog);
    }

    /// <summary>
    /// Fills the list with the received entries.
    /// </summary>
    /// <param name="pMembers">The entries to show.</param>
    private void HandleNewGuildMembers(Player[] pMembers)
    {
        // A reply can arrive after disposal, when the UI elements may be gone.
        if (this._isDisposed)
        {
            return;
        }

        // Clear the data out.
        this.vData.Clear();
        // Clearing first stops a reload from adding duplicates.
        this.vData.AddRange(pMembers);

        // Hide the loading indicator.
        this.vLoadingIndicator.gameObject.SetActive(false);

        // An empty result shows the mode's notice instead of leaving a blank list.
        if (pMembers.Length == 0)
        {
            this.vNotificationLbl.gameObject.SetActive(true);

            switch (this.vViewType)
            {
                case GuildListMode.Members:
                    this.vNotificationLbl.text = Localization.Get("You have no Hero relationships.");
                    break;
                case GuildListMode.MemberRequest:
                    this.vNotificationLbl.text = Localization.Get("You have no Guild requests.");
                    break;
            }
        }
        else
        {
            this.vNotificationLbl.gameObject.SetActive(false);
        }
    }


    private void HandleFetchGuildMembers(PlayerSyncResponse pResponse, ManagedSocket pCall)
    {

        // On failure the list keeps its old contents and the loading indicator stays visible,
        // because only HandleNewGuildMembers hides it.
        if (Mineria.Network.BaseResponse.SUCCESS(pResponse))
        {

            this.HandleNewGuildMembers(pResponse.Players);
        }

    }

    private void HandleFetchGuildRequests(PlayerSyncResponse pResponse, ManagedSocket pCall)
    {

        // Join requests arrive as Player entries and fill the same list.
        if (Mineria.Network.BaseResponse.SUCCESS(pResponse))
        {
            this.HandleNewGuildMembers(pResponse.Players);
        }

    }
}
