/*
 * Lists the player's quests in a vertical grid, one QuestEntryView per entry in
 * Player.Current.Quests.Quests. Views are rebuilt only when the JSON form of that array differs
 * from the last one drawn. A rebuild can happen at start and whenever Player raises
 * PropertyChanged for the watched property. Load, complete and replace each send a request whose
 * handler only stores the returned quests on Player.Current, so any redraw has to come through
 * that listener. Each entry opens an action popup bound to its index, and its completed marker
 * completes the quest directly.
 */
using System;
using Mineria.GUI;
using UnityEngine;

public sealed partial class QuestDialog : ControlGridDialog
{
    private GameObject itemTemplate;
    private string questsSnapshot;
    /// <summary>
    /// Delegates are cached in statics on first use, so every request and back action reuses one
    /// instance.
    /// </summary>
    private static SimpleGoBackAction.CreateHostedDialogHandler createHostedHandler;
    private static ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback loadQuestsCallback;
    private static ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback completeQuestCallback;
    private static ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback replaceQuestCallback;

    public QuestDialog()
    {
    }

    /// <summary>
    /// Going back recreates a fresh QuestDialog through CreateHosted instead of restoring this one.
    /// </summary>
    public override IHostedDialogBackAction BackAction
    {
        get
        {
            if (QuestDialog.createHostedHandler == null)
            {
                QuestDialog.createHostedHandler = new SimpleGoBackAction.CreateHostedDialogHandler(QuestDialog.CreateHosted);
            }
            return new SimpleGoBackAction(QuestDialog.createHostedHandler, base.GetType());
        }
    }

    protected override void _InitializeBadges(GameObject template, object data)
    {
        base.SetTitle(Localization.Get(StringTable.igx(-474671776)));
        base.layoutMode = ControlGridDialog.GridLayoutMode.Vertical;
        base.stretchCells = false;
        base.isLocked = true;
        base.hasResourceHeader = false;
        // Each cell is 580 by 860, and the grid does not stretch the cells.
        base.cellSize = new Vector2(580f, 860f);
        // Stored before RefreshQuests, which builds every entry view from this template.
        this.itemTemplate = template;
        // First draws the quests the client already holds, then subscribes and asks the server for
        // a fresh copy.
        this.RefreshQuests();
        Player.Current.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.OnPlayerPropertyChanged);
        this.LoadQuests();
    }

    protected override void _DestroyDialog()
    {
        // A new delegate for the same method and target compares equal, so this removes the one
        // added at init.
        Player.Current.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(this.OnPlayerPropertyChanged);
        base._DestroyDialog();
    }

    private void OnPlayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        // Ignores an event that arrives after the dialog is disposed.
        if (!base.IsDisposed)
        {
            Mineria.Data.PropertyNameCollection propertyNameCollection = new Mineria.Data.PropertyNameCollection(args);
            if (propertyNameCollection.Contains(new object[]
            {
                StringTable.igx(-474671756)
            }))
            {
                this.RefreshQuests();
                this.RefreshDialog();
            }
        }
    }

    private string GetQuestsSnapshot()
    {
        // Stays an empty string when there are no quests.
        string result = string.Empty;
        if (Player.Current.Quests != null && Player.Current.Quests.Quests != null)
        {
            result = MineriaExtensions.ToJson(Player.Current.Quests.Quests);
        }
        return result;
    }

    private void RefreshQuests()
    {
        string text = this.GetQuestsSnapshot();
        // questsSnapshot starts null, so the first call rebuilds even with an empty snapshot.
        // Later calls with unchanged quests skip the rebuild.
        if (text != this.questsSnapshot)
        {
            this.questsSnapshot = text;
            for (int i = 0; i < this.controls.Count; i++)
            {
                // Old views are disposed before the list is cleared, so none outlive the rebuild.
                this.controls[i].Dispose();
            }
            this.controls.Clear();
            if (Player.Current.Quests != null && Player.Current.Quests.Quests != null)
            {
                for (int j = 0; j < Player.Current.Quests.Quests.Length; j++)
                {
                    QuestDialog.QuestSlotContext slot = new QuestDialog.QuestSlotContext();
                    slot.owner = this;
                    // The index is the quest's position at build time, and it is what
                    // CompleteQuest and ReplaceQuest send.
                    slot.questIndex = j;
                    slot.questView = new QuestEntryView(this.itemTemplate);
                    slot.questView.SetQuest(Player.Current.Quests.Quests[j]);
                    slot.questView.UIObject.GetEventListener().onClick = new UIEventListener.VoidDelegate(slot.OnQuestClicked);
                    slot.questView.GetCompletedObject().GetEventListener().onClick = new UIEventListener.VoidDelegate(slot.OnCompletedClicked);
                    this.controls.Add(slot.questView);
                }
                // An empty array shows a localized description instead of entries.
                if (Player.Current.Quests.Quests.Length == 0)
                {
                    base.SetDescription(Localization.Get(StringTable.igx(-474671807)));
                }
            }
        }
        // Runs on every call, whether or not the quests changed.
        QuestProgress2.Current.LoadFromPlayer(Player.Current);
    }

    private void LoadQuests()
    {
        // An empty body asks for the current quest list.
        ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask> request = new MapRecordDefinition().WithRequest(new AccountRequestBody());
        if (QuestDialog.loadQuestsCallback == null)
        {
            QuestDialog.loadQuestsCallback = new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(QuestDialog.OnQuestsLoaded);
        }
        request.SetDeferredHandler(QuestDialog.loadQuestsCallback);
    }

    private void CompleteQuest(int index)
    {
        RequestAlpha146 requestHandler = new RequestAlpha146();
        AccountRequestBody body = new AccountRequestBody();
        body.SetQuestIndex(index);
        ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask> request = requestHandler.WithRequest(body);
        if (QuestDialog.completeQuestCallback == null)
        {
            QuestDialog.completeQuestCallback = new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(QuestDialog.OnQuestCompleted);
        }
        request.SetDeferredHandler(QuestDialog.completeQuestCallback);
    }

    private void ReplaceQuest(int index)
    {
        // Checked on the client first. When it fails, no request is sent and the cooldown error is
        // shown.
        if (Player.Current.Quests.CanReplaceQuest)
        {
            ReplaceQuestRequest requestHandler = new ReplaceQuestRequest();
            AccountRequestBody body = new AccountRequestBody();
            body.SetQuestIndex(index);
            ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask> request = requestHandler.WithRequest(body);
            if (QuestDialog.replaceQuestCallback == null)
            {
                QuestDialog.replaceQuestCallback = new ServerRequest<AccountRequestBody, BuildingUpgradeCompletedTask>.ResponseCallback(QuestDialog.OnQuestReplaced);
            }
            request.SetDeferredHandler(QuestDialog.replaceQuestCallback);
        }
        else
        {
            MessageDialog2.ShowErrorCode(ServerError.ERROR_QUEST_REPLACE_COOLDOWN);
        }
    }

    public static QuestDialog ShowInHost(IHostingDialog host)
    {
        QuestDialog dialog = UIDialog.CreateDialog<QuestDialog>(host, StringTable.igx(-474656287), (object)null);
        host.HostDialog(dialog);
        return dialog;
    }

    public static QuestDialog OpenInFullScreen()
    {
        // Reuses a full-screen dialog that is already open, or opens one with ShowBlue.
        IHostingDialog host = UIDialog.GetFirstDialogOfType(typeof(SH.GUI.Dialog.FullScreenDialog)) as IHostingDialog;
        if (host == null)
        {
            host = SH.GUI.Dialog.FullScreenDialog.ShowBlue();
        }
        return QuestDialog.ShowInHost(host);
    }

    private static IHostedDialog CreateHosted(IHostingDialog host, IHostedDialog previous)
    {
        return UIDialog.CreateDialog<QuestDialog>(host, StringTable.igx(-474656287), (object)null);
    }

    private static void OnQuestsLoaded(BuildingUpgradeCompletedTask response, ManagedSocket socket)
    {
        // On failure the quests on Player.Current stay as they were, and no message is shown.
        if (Mineria.Network.BaseResponse.SUCCESS(response))
        {
            Player.Current.Quests = response.Player.Quests;
        }
    }

    private static void OnQuestCompleted(BuildingUpgradeCompletedTask response, ManagedSocket socket)
    {
        // Follows the same rule as OnQuestsLoaded: quests are replaced only on success.
        if (Mineria.Network.BaseResponse.SUCCESS(response))
        {
            Player.Current.Quests = response.Player.Quests;
        }
    }

    private static void OnQuestReplaced(BuildingUpgradeCompletedTask response, ManagedSocket socket)
    {
        // Follows the same rule as OnQuestsLoaded: quests are replaced only on success.
        if (Mineria.Network.BaseResponse.SUCCESS(response))
        {
            Player.Current.Quests = response.Player.Quests;
        }
    }

    private sealed partial class QuestSlotContext
    {
        internal QuestEntryView questView;
        internal int questIndex;
        internal QuestDialog owner;

        public QuestSlotContext()
        {
        }

        /// <summary>
        /// Opens the quest's action popup over the entry: submit a completed quest, or change it.
        /// </summary>
        internal void OnQuestClicked(GameObject go)
        {
            // The entry's world position is turned into screen coordinates and divided by the
            // manual scale to match UI units.
            Vector3 pt = UICamera.current.GetComponent<Camera>().WorldToScreenPoint(this.questView.UIObject.transform.position) / AppEnvironment.GetManualScale();
            // The 176 by 172 rectangle is centered on that point, so a point at (400, 300) gives a
            // rectangle starting at (312, 214).
            QuestActionDialog popup = QuestActionDialog.Create(new Rect(pt.x - 88f, pt.y - 86f, 176f, 172f), this.questIndex);
            // Accept runs CompleteQuest and decline runs ReplaceQuest, each with the index the
            // popup passes.
            popup.OnAccept = this.owner.CompleteQuest;
            popup.OnDecline = this.owner.ReplaceQuest;
        }

        internal void OnCompletedClicked(GameObject go)
        {
            // The completed marker skips the popup and completes the quest at once.
            this.owner.CompleteQuest(this.questIndex);
        }
    }
}
