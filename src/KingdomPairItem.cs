/*
 * Fills an event panel with the kingdoms taking part in a timed event. With more than two members,
 * the two fixed columns are hidden and one kingdom_name cell per kingdom is added under the grid.
 * Those cells are laid out either as two side columns for a two-team fight or as a three-column
 * grid, and then all anchors under the grid are reset. With two or fewer members, the fixed left
 * and right labels show the first and second kingdom instead. UpdateGUI then shifts some children
 * up by BottomOffset.
 */
using System;
using UnityEngine;

public sealed class KingdomPairItem : TimedEventPanel
{
    public KingdomPairItem(GameObject parent, TabBar tabBar, UIScrollView scroll_view, TimedEvent timedEvent, long row_id)
        : base("kingdom_item_full", parent, tabBar, scroll_view, timedEvent, row_id)
    {
        // The team layout needs IsTeam and exactly two team groups; any other case with more than
        // two members falls through to the generic three-column grid.
        if (Schedule.TimeOffsets.Members.Length > 2)//more than two kingdoms
        {
            UIObject.GetChild("kingdoms_grid", "col_left").SetActive(false);
            UIObject.GetChild("kingdoms_grid", "col_right").SetActive(false);

            GameObject group = UIObject.GetChild("kingdoms_grid");
            if (Schedule.TimeOffsets.IsTeam && Schedule.TimeOffsets.TeamGroups != null && Schedule.TimeOffsets.TeamGroups.Length == 2)//VS fight and two teams
            {
                UIObject.GetChild("kingdoms_grid", "UIWidgetList").SetActive(true);

                // Cells are 60 high and the block is centred on -410 below the grid's top. For
                // example, three kingdoms give init_offset -320, so the rows span -320 to -380,
                // -380 to -440 and -440 to -500.
                int init_offset = -410 + Schedule.TimeOffsets.TeamGroups[0].Length * 30;
                for (int index = 0; index < Schedule.TimeOffsets.TeamGroups[0].Length; ++index)
                {
                    var kingdom = WorldMap.Current.FindContinent(Schedule.TimeOffsets.TeamGroups[0][index]);
                    int top = init_offset - (index * 60);

                    var obj = ResourceHelper.AddResourceChild(@"kingdom_name", group);
                    var cell = obj.GetComponent<UIWidget>();

                    cell.leftAnchor.target = group.transform;
                    cell.rightAnchor.target = group.transform;
                    cell.topAnchor.target = group.transform;
                    cell.bottomAnchor.target = group.transform;

                    cell.leftAnchor.Set(0, 0);
                    // The first team fills the left third of the grid; the second loop uses the
                    // right third, so no cells are placed in the middle third.
                    cell.rightAnchor.Set(0.33333334f, 0);
                    cell.topAnchor.Set(1f, top);
                    cell.bottomAnchor.Set(1f, top - 60);

                    obj.GetChild<UILabel>("kingdom_name").text = kingdom.KingdomNameWithID;
                }
                init_offset = -410 + Schedule.TimeOffsets.TeamGroups[1].Length * 30;
                for (int index = 0; index < Schedule.TimeOffsets.TeamGroups[1].Length; ++index)
                {
                    var kingdom = WorldMap.Current.FindContinent(Schedule.TimeOffsets.TeamGroups[1][index]);
                    int top = init_offset - (index * 60);

                    var obj = ResourceHelper.AddResourceChild(@"kingdom_name", group);
                    var cell = obj.GetComponent<UIWidget>();

                    cell.leftAnchor.target = group.transform;
                    cell.rightAnchor.target = group.transform;
                    cell.topAnchor.target = group.transform;
                    cell.bottomAnchor.target = group.transform;

                    cell.leftAnchor.Set(0.666666675f, 0f);
                    cell.rightAnchor.Set(1f, 0f);
                    cell.topAnchor.Set(1f, top);
                    cell.bottomAnchor.Set(1f, top - 60);

                    obj.GetChild<UILabel>("kingdom_name").text = kingdom.KingdomNameWithID;
                }
            }
            else
            {
                UIObject.GetChild("kingdoms_grid", "UIWidgetList").SetActive(false);
                // Three kingdoms go in each row. For example, five members give two rows and
                // init_offset -350, and index 4 lands in row 1 (top -410) and column 1 (anchors
                // from 1/3 to 2/3).
                int rows = (int)Math.Ceiling(Schedule.TimeOffsets.Members.Length / 3.0f);

                int init_offset = -410 + rows * 30;

                for (int index = 0; index < Schedule.TimeOffsets.Members.Length; ++index)
                {
                    var kingdom = WorldMap.Current.FindContinent(Schedule.TimeOffsets.Members[index]);
                    int top = init_offset - (index / 3) * 60;

                    var obj = ResourceHelper.AddResourceChild(@"kingdom_name", group);
                    var cell = obj.GetComponent<UIWidget>();

                    cell.leftAnchor.target = group.transform;
                    cell.rightAnchor.target = group.transform;
                    cell.topAnchor.target = group.transform;
                    cell.bottomAnchor.target = group.transform;

                    cell.leftAnchor.Set((index % 3) / 3.0f, 0);
                    cell.rightAnchor.Set(((index % 3) + 1) / 3.0f, 0);
                    cell.topAnchor.Set(1f, top);
                    cell.bottomAnchor.Set(1f, top - 60);

                    obj.GetChild<UILabel>("kingdom_name").text = kingdom.KingdomNameWithID;
                }
            }

            // reset grid and all its children's anchors
            WidgetLayoutHelper.ResetAnchors(group);
        }
        else
        {
            Continent att = null;
            Continent def = null;

            // With a single member, both columns show the same kingdom, since att and def start
            // out equal.
            if (Schedule.TimeOffsets.Members.Length > 0)
                att = def = WorldMap.Current.FindContinent(Schedule.TimeOffsets.Members[0]);
            if (Schedule.TimeOffsets.Members.Length > 1)
                def = WorldMap.Current.FindContinent(Schedule.TimeOffsets.Members[1]);

            UIObject.GetChild<UILabel>("kingdoms_grid", "col_left", "kingdom_name").text
                = att.KingdomNameWithID;
            UIObject.GetChild<UILabel>("kingdoms_grid", "col_right", "kingdom_name").text
                = def.KingdomNameWithID;

        }

        // Runs after either layout, so the bottom offset applies to both.
        UpdateGUI();
    }

    /// <summary>
    /// Does nothing unless BottomOffset is positive. Otherwise, the active defend and attack labels
    /// move up by it, and each active content widget has both its top and bottom anchor offsets
    /// raised by it and reapplied, so the widget moves without changing height.
    /// </summary>
    void UpdateGUI()
    {
        if (BottomOffset > 0)
        {
            var widget = UIObject.GetChild("lab_defend");
            if (widget.activeSelf)
            {
                widget.transform.localPosition += new Vector3(0, BottomOffset, 0);
            }

            widget = UIObject.GetChild("lab_attack");
            if (widget.activeSelf)
            {
                widget.transform.localPosition += new Vector3(0, BottomOffset, 0);
            }

            var back = UIObject.GetChild<UIWidget>("content_webiew");

            if (back.gameObject.activeSelf)
            {
                back.topAnchor.absolute += BottomOffset;
                back.bottomAnchor.absolute += BottomOffset;
                back.ResetAndUpdateAnchors();
            }

            back = UIObject.GetChild<UIWidget>("content_webiew_2");

            if (back.gameObject.activeSelf)
            {
                back.topAnchor.absolute += BottomOffset;
                back.bottomAnchor.absolute += BottomOffset;
                back.ResetAndUpdateAnchors();
            }
        }
    }

}
