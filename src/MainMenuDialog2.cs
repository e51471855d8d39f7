/*
 * A full-screen main menu hosted inside a host dialog. Initialization sizes and places a grid of
 * entry buttons to fit the screen, wires each entry to a handler, and hides or grays out entries
 * according to settings and city state. It then attaches a badge counter to several entries.
 * Badges follow Player.Current.Counts through a PropertyChanged subscription, which _DestroyDialog
 * removes before it destroys the badges. Most entries open their target inside the same host.
 * Territory and marks close the menu first, and territory reopens a fresh menu through Show when
 * it finishes.
 */
using System.ComponentModel;
using Mineria.GUI;
using UnityEngine;

public sealed class MainMenuDialog2 : UIDialog, IHostedDialog
{
    private BadgeCounter _mailBadge;
    private BadgeCounter _reportBadge;
    private BadgeCounter _guildBadge;
    private BadgeCounter _newsBadge;
    private BadgeCounter _helpBadge;
    private BadgeCounter _bagBadge;
    private BadgeCounter _referralBadge;
    private BadgeCounter _questBadge;
    private BadgeCounter _guildHelpBadge;
    private BadgeCounter _eventBadge;

    public bool OnBack(IHostingDialog host)
    {
        // Always returns true for the host, whatever state the menu is in.
        return true;
    }

    public void OnRemoved(IHostingDialog host, IHostedDialog next)
    {
        // Disposes the menu whenever the host replaces or removes it.
        Dispose();
    }

    public UIDialog Dialog
    {
        get { return this; }
    }

    public IHostedDialogBackAction BackAction
    {
        // A new back action is built on each read. It recreates this menu through
        // CreateHostedDialog when the user navigates back to it.
        get { return new SimpleGoBackAction(new SimpleGoBackAction.CreateHostedDialogHandler(CreateHostedDialog), base.GetType()); }
    }

    private void _InitializeDialog()
    {
        UIGrid grid = MineriaExtensions.FindChildComponentByName<UIGrid>(DialogObject, StringTable.Get(-474628355));
        Vector2 screenSize = AppEnvironment.GetManualScreenSize();
        // Fits as many cells per row as the screen allows after an 80-unit margin: a width of 1280
        // and a cell width of 200 give floor(1200 / 200) = 6.
        grid.maxPerLine = Mathf.FloorToInt((screenSize.x - 80f) / grid.cellWidth);
        // Places the grid 200 units below the top edge: a height of 720 gives a y position of 160.
        grid.transform.localPosition = new Vector3(0f, screenSize.y / 2f - 200f, 0f);
        _host.Title = Localization.Get(StringTable.Get(-474672711));

        GetEventListner(StringTable.Get(-474672753)).onClick = OnQuestClicked;
        GetEventListner(StringTable.Get(-474672738)).onClick = OnReferralClicked;
        GetEventListner(StringTable.Get(-474672532)).onClick = OnHelpClicked;
        GetEventListner(StringTable.Get(-474672514)).onClick = OnProfileClicked;
        GetEventListner(StringTable.Get(-474672561)).onClick = OnSettingsClicked;
        GetEventListner(StringTable.Get(-474672547)).onClick = OnNewsClicked;
        GetEventListner(StringTable.Get(-474672593)).onClick = OnReportClicked;
        GetEventListner(StringTable.Get(-474672577)).onClick = OnContinentClicked;
        GetEventListner(StringTable.Get(-474672631)).onClick = OnGuildClicked;
        GetEventListner(StringTable.Get(-474672609)).onClick = OnTerritoryClicked;
        GetEventListner(StringTable.Get(-474672404)).onClick = OnMarksClicked;
        GetEventListner(StringTable.Get(-474672386)).onClick = OnMailClicked;
        GetEventListner(StringTable.Get(-474672440)).onClick = OnResearchClicked;
        GetEventListner(StringTable.Get(-474672420)).onClick = OnBagClicked;
        GetEventListner(StringTable.Get(-474672471)).onClick = OnChatClicked;
        GetEventListner(StringTable.Get(-474672453)).onClick = OnTabbedDialogClicked;
        GetEventListner(StringTable.Get(-474672501)).onClick = OnEventsClicked;
        GetEventListner(StringTable.Get(-474672485)).onClick = OnHeroClicked;
        GetEventListner(StringTable.Get(-474672491)).onClick = OnAccountClicked;

        // Three entries are shown only when their setting is on. Reposition runs after this, so
        // hidden entries leave no gap in the grid.
        MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672501)).SetActive(GameSettings2.Current.EnableEvent);
        MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672485)).SetActive(GameSettings2.Current.EnableHero);
        MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672491)).SetActive(GameSettings2.Current.EnableZendeskSupport);
        // Grays out research with the same city check that OnResearchClicked uses, so a grayed
        // entry shows a notice instead of opening.
        MineriaExtensions.Grayscale(GetChildObject(StringTable.Get(-474672440)), !Player.Current.MainCity.CheckSelfCondition(10L, 1L));
        grid.Reposition();

        // Each badge is found under the same child name inside its entry, so every badged entry's
        // prefab needs that child.
        _mailBadge = new BadgeCounter(MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672386), StringTable.Get(-474635757)));
        _reportBadge = new BadgeCounter(MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672593), StringTable.Get(-474635757)));
        _guildBadge = new BadgeCounter(MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672631), StringTable.Get(-474635757)));
        _newsBadge = new BadgeCounter(MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672547), StringTable.Get(-474635757)));
        _helpBadge = new BadgeCounter(MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672532), StringTable.Get(-474635757)));
        _bagBadge = new BadgeCounter(MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672420), StringTable.Get(-474635757)));
        _referralBadge = new BadgeCounter(MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672738), StringTable.Get(-474635757)));
        _questBadge = new BadgeCounter(MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672753), StringTable.Get(-474635757)));
        _guildHelpBadge = new BadgeCounter(MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672471), StringTable.Get(-474635757)));
        _eventBadge = new BadgeCounter(MineriaExtensions.GetChild(DialogObject, StringTable.Get(-474672501), StringTable.Get(-474635757)));

        // The subscription is added only after every badge exists, because UpdateBadges touches
        // all of them.
        Player.Current.Counts.PropertyChanged += OnCountsChanged;
        UpdateBadges();
    }

    protected override void _DestroyDialog()
    {
        // Unsubscribes before destroying the badges, so a late count change cannot update a
        // destroyed badge.
        Player.Current.Counts.PropertyChanged -= OnCountsChanged;
        ResourceHelper.DestroyAndClear(ref _mailBadge);
        ResourceHelper.DestroyAndClear(ref _reportBadge);
        ResourceHelper.DestroyAndClear(ref _guildBadge);
        ResourceHelper.DestroyAndClear(ref _newsBadge);
        ResourceHelper.DestroyAndClear(ref _helpBadge);
        ResourceHelper.DestroyAndClear(ref _bagBadge);
        ResourceHelper.DestroyAndClear(ref _referralBadge);
        ResourceHelper.DestroyAndClear(ref _questBadge);
        ResourceHelper.DestroyAndClear(ref _guildHelpBadge);
        ResourceHelper.DestroyAndClear(ref _eventBadge);
        base._DestroyDialog();
    }

    /// <summary>
    /// Refreshes every badge on each call, whichever count changed.
    /// </summary>
    private void UpdateBadges()
    {
        _mailBadge.SetBadgeCount(Player.Current.Counts.MailCount);
        _reportBadge.SetBadgeCount(Player.Current.Counts.ReportCount);
        _guildBadge.SetBadgeCount(Player.Current.Counts.GuildCount);
        _newsBadge.SetBadgeCount(Player.Current.Counts.NewsCount);
        _helpBadge.SetBadgeCount(Player.Current.Counts.HelpCount);
        _bagBadge.SetBadgeCount(Player.Current.Counts.BagCount);
        _referralBadge.SetBadgeCount(Player.Current.Counts.ReferralCount);
        _questBadge.SetBadgeCount(Player.Current.Counts.QuestCount);
        _guildHelpBadge.SetBadgeCount(Player.Current.Counts.GuildHelpCount);
        // When events are disabled, the event badge is never set and its entry is hidden anyway.
        if (GameSettings2.Current.EnableEvent)
        {
            _eventBadge.SetBadgeCount(Player.Current.Counts.EventCount);
        }
    }

    private void OnCountsChanged(object sender, PropertyChangedEventArgs args)
    {
        UpdateBadges();
    }

    public static MainMenuDialog2 Show()
    {
        SH.GUI.Dialog.FullScreenDialog host = SH.GUI.Dialog.FullScreenDialog.ShowRed();
        // The menu is created inside a newly shown full-screen host, and it must be hosted before
        // it appears.
        MainMenuDialog2 dialog = UIDialog.CreateDialog<MainMenuDialog2>((IHostingDialog)host, StringTable.Get(-474672262));
        host.HostDialog(dialog);
        return dialog;
    }

    private static IHostedDialog CreateHostedDialog(IHostingDialog host, IHostedDialog previous)
    {
        return UIDialog.CreateDialog<MainMenuDialog2>(host, StringTable.Get(-474672262));
    }

    private void OnQuestClicked(GameObject sender)
    {
        QuestDialog.ShowInHost(_host);
    }

    private void OnReferralClicked(GameObject sender)
    {
        ReferralDialog.Create(_host);
    }

    private void OnHelpClicked(GameObject sender)
    {
        HelpshiftService.ShowContactUs(_host);
    }

    private void OnProfileClicked(GameObject sender)
    {
        MainMenuDialog.OpenFor(_host, Player.Current);
    }

    private void OnSettingsClicked(GameObject sender)
    {
        AudioSettingsDialog.Open(_host);
    }

    private void OnNewsClicked(GameObject sender)
    {
        BlogNotifier.ShowLatestBlog(_host);
    }

    private void OnReportClicked(GameObject sender)
    {
        ReportDialog2.CreateReportDialog(_host);
    }

    private void OnContinentClicked(GameObject sender)
    {
        ContinentDialog.OpenDialog(_host);
    }

    private void OnGuildClicked(GameObject sender)
    {
        SH.GUI.Dialog.GuildDialog.Show(_host);
    }

    private void OnTerritoryClicked(GameObject sender)
    {
        // Closes the menu before opening territory and passes Reopen, so a new menu is shown when
        // territory finishes.
        CloseDialog();
        TerritoryDialog.ShowFor(Player.Current.Continent, Reopen);
    }

    private void OnMarksClicked(GameObject sender)
    {
        // The marks dialog opens outside the host, after the menu is closed, and with no reopen
        // callback.
        CloseDialog();
        MarksDialog.Show(Player.Current);
    }

    private void OnMailClicked(GameObject sender)
    {
        MailDialog.Create(_host);
    }

    private void OnResearchClicked(GameObject sender)
    {
        // Building type 10 is looked up only after the same condition that controls the gray-out
        // passes.
        if (Player.Current.MainCity.CheckSelfCondition(10L, 1L))
        {
            ResearchLayoutDialog.ShowInDialog(_host, Player.Current.MainCity.FindBuildingOfType(10));
        }
        else
        {
            MessageDialog2.ShowNotice(Localization.Get(StringTable.Get(-474672318)));
        }
    }

    private void OnBagClicked(GameObject sender)
    {
        ItemCategoryDialog.OpenHostedDialog(_host);
    }

    private void OnChatClicked(GameObject sender)
    {
        ChatDialog.ShowInHost(_host);
    }

    private void OnTabbedDialogClicked(GameObject sender)
    {
        TabbedDialog.Open(_host);
    }

    private void OnEventsClicked(GameObject sender)
    {
        EventsDialog.Show(_host);
    }

    private void OnHeroClicked(GameObject sender)
    {
        PvpDialog.Show(_host, Player.Current.MainHero);
    }

    private static void OnAccountClicked(GameObject sender)
    {
        // A missing or empty secondary id shows a message dialog instead of opening the name
        // dialog.
        if (string.IsNullOrEmpty(Player.Current.secondaryId))
        {
            ConfirmDialog2.CreateMessageDialog(Localization.Get(StringTable.Get(-474672337)), Localization.Get(StringTable.Get(-474672336)));
        }
        else
        {
            PlayerNameDialog.Open();
        }
    }

    private static void Reopen()
    {
        // Opens a completely new host and menu, not the instance that was closed.
        Show();
    }
}
