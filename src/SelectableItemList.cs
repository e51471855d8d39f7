/*
 * A titled panel that lists guilds as GuildMemberListItem rows. SetItems rebuilds the rows, and
 * selecting a row passes it to the ReportListPanel. ClearSelectionExcept deselects every other
 * row's guild. Rows are destroyed on each rebuild and on disposal.
 */
using System.Collections.Generic;

using Mineria.Data;

using UnityEngine;

public sealed class SelectableItemList : DisposableObject
{
    private List<GuildMemberListItem> items;
    private string stateText;
    private ReportListPanel panel;
    private UIWidget container;

    public SelectableItemList(UIWidget container, string title, string stateText, ReportListPanel panel)
    {
        this.items = new List<GuildMemberListItem>();
        this.stateText = stateText;
        this.container = container;
        this.panel = panel;
        container.GetChild<UILabel>(StringTable.igx(-474633488), StringTable.igx(-474642339)).text = title;
    }

    public UIWidget GetContainer()
    {
        return container;
    }

    public void SetItems(Guild[] guilds)
    {
        ClearItems();
        // This child of the container is hidden on every rebuild.
        container.GetChild(StringTable.igx(-474624496)).SetActive(false);
        if (guilds != null && guilds.Length > 0)
        {
            container.gameObject.SetActive(true);
            // Height starts at 20 and grows by each row's height, so three rows of 40 give 140.
            container.height = 20;
            for (int i = 0; i < guilds.Length; i++)
            {
                // Every guild is given this list's stateText, which changes the caller's objects.
                guilds[i].stateText = stateText;
                GuildMemberListItem item = new GuildMemberListItem(container.gameObject, new ValueCallback<GuildMemberListItem>(OnItemSelected));
                item.Index = i;
                item.Total = guilds.Length;
                item.Data = guilds[i];
                item.Item.width = container.width - 70;
                // Rows stack downward, each centred in its slot. With a row height of 40, index 2
                // sits at y = -(80 + 20) = -100.
                item.Item.transform.localPosition = new Vector3(-5f, (item.Item.height * i + item.Item.height / 2f) * -1f, 0f);
                items.Add(item);
                container.height += item.Item.height;
            }
            WidgetLayoutHelper.ResetAnchors(container.gameObject);
        }
        else
        {
            // A null or empty array hides the container, and ClearSelectionExcept then does
            // nothing.
            container.gameObject.SetActive(false);
        }
    }

    public void ClearSelectionExcept(object selected)
    {
        if (!container.gameObject.activeSelf)
        {
            return;
        }

        for (int i = 0; i < items.Count; i++)
        {
            // The selection is compared by reference against the row items, not their guilds.
            if (items[i] != selected)
            {
                (items[i].Data as Guild).IsSelected = false;
            }
        }
    }

    protected override void _DisposeInternal()
    {
        ClearItems();
    }

    private void OnItemSelected(GuildMemberListItem item)
    {
        panel.SetData(item);
    }

    private void ClearItems()
    {
        for (int i = 0; i < items.Count; i++)
        {
            GuildMemberListItem item = items[i];
            ResourceHelper.DestroyAndClear(ref item);
        }
        items.Clear();
    }
}
