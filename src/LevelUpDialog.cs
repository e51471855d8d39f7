/*
 * Small positioned popup that describes a building slot's current level and, if one exists, its
 * next upgrade, then passes the slot name and the text to SetContent. CreateLevelUpDialog builds
 * it under the game's root object and passes the rect and slot along.
 */
using System;
using System.Text;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed class LevelUpDialog : PositionedDialog
{
    protected void _InitializeDialog(Rect rect, BuildingSlot slot)
    {
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        _animation = UIDialog.AnimationType.Expand;
        StringBuilder stringBuilder = new StringBuilder();
        Technology technology = slot.NextLevelInfo;
        if (technology != null)
        {
            // Upgrade time is the category's token count scaled by one plus bonus 22, rounded up
            // to whole seconds: 100 tokens with a bonus of -0.2 gives 80 seconds.
            stringBuilder.AppendFormat(Localization.Get(StringTable.Get(-474676722)), TextHelper.FormatSeconds((float)Math.Ceiling((double)(technology.category.Tokens * (1f + CityBonus.GetBonusValue(22, Player.Current.Bonus))))));
            stringBuilder.AppendLine();
        }
        stringBuilder.AppendFormat(Localization.Get(StringTable.Get(-474676502)), slot.Level, slot.MaxLevel);
        // At level 0 there is no current description, so only the level line appears.
        if (slot.Level > 0)
        {
            stringBuilder.AppendFormat(StringTable.Get(-474676490), slot.Info.Description);
        }
        if (technology != null)
        {
            // The next-level block starts on a new line and uses level + 1. Without a
            // NextLevelInfo it is left out, along with the time line.
            stringBuilder.AppendLine();
            stringBuilder.AppendFormat(Localization.Get(StringTable.Get(-474676519)), slot.Level + 1, slot.MaxLevel);
            stringBuilder.AppendFormat(StringTable.Get(-474676490), technology.Description);
        }
        SetContent(rect, slot.Info.Name, stringBuilder.ToString());
    }

    public static LevelUpDialog CreateLevelUpDialog(Rect rect, BuildingSlot slot)
    {
        return UIDialog.CreateDialog<LevelUpDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474661813), rect, slot);
    }
}
