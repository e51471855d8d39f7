/*
 * Shows a light-dismiss positioned dialog describing a talent. _InitializeDialog builds the body
 * in one StringBuilder. It starts with the current bonus, then the next level's bonus, then the
 * lock requirements, and ends with a description. AppendSeparator puts a line break between
 * sections only once something has been written. CreateBonusDialog opens the "TraitDetailDialog"
 * prefab and passes rect, trait and layer in the same order as _InitializeDialog's parameters. The
 * talent's name becomes the title through SetContent.
 */
using System.Text;
using Mineria.Data;
using Mineria.GUI;
using SH;
using SH.GUI;
using UnityEngine;

public sealed class LevelBonusDialog : PositionedDialog
{
    protected void _InitializeDialog(Rect rect, Talent trait, int lightDismissLayer)
    {
        this._backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        this._fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        this._animation = UIDialog.AnimationType.Expand;
        this._lightDismissLayer = lightDismissLayer;
        StringBuilder stringBuilder = new StringBuilder();
        // The current value appears only for a talent already above level 0, and never for a
        // lock-switch bonus.
        if (trait.Level > 0 && !trait.Info.BonusInfo.IsLockSwitchBonus)
        {
            stringBuilder.Append(Localization.Format("TraitDialogCurrentBonusValue", new object[]
            {
                trait.Info.BonusValue
            }));
        }
        BonusEntry nextLevelInfo = trait.NextLevelInfo;
        // With a next level, the body describes that level; otherwise the else branch shows the
        // talent's own description.
        if (nextLevelInfo != null)
        {
            if (!trait.Info.BonusInfo.IsLockSwitchBonus)
            {
                this.AppendSeparator(stringBuilder);
                stringBuilder.Append(Localization.Format("TraitDialogNextBonusValue", new object[]
                {
                    nextLevelInfo.BonusValue
                }));
            }
            if (trait.IsNextLevelLocked)
            {
                this.AppendSeparator(stringBuilder);
                stringBuilder.Append("[");
                stringBuilder.Append(Localization.Get("TraitDialogLockedTrait"));
                stringBuilder.Append("] (");
                // Each requirement adds the summed entry value and the entry name, followed by a
                // space. Two requirements therefore produce "[locked] (first second )".
                for (int i = 0; i < nextLevelInfo.Requirements.Length; i++)
                {
                    stringBuilder.Append(Localization.Format("TraitDialogLockedTraitEntry", new object[]
                    {
                        LevelTable.Current.SumEntryValues(nextLevelInfo.Requirements[i].FirstValue, nextLevelInfo.Requirements[i].SecondValue),
                        LevelTable.Current.GetEntry(nextLevelInfo.Requirements[i].FirstValue, nextLevelInfo.Requirements[i].SecondValue).Name
                    }));
                    stringBuilder.Append(' ');
                }
                stringBuilder.Append(")");
            }
            // The description always comes last, on its own line when any section precedes it.
            this.AppendSeparator(stringBuilder);
            stringBuilder.AppendFormat("{0}", nextLevelInfo.Description);
        }
        else
        {
            this.AppendSeparator(stringBuilder);
            stringBuilder.AppendFormat("{0}", trait.Info.Description);
        }
        this.SetContent(rect, trait.Info.Name, stringBuilder.ToString());
    }

    /// <summary>
    /// Skipping the line break on an empty builder keeps the first section from starting with a
    /// blank line.
    /// </summary>
    private void AppendSeparator(StringBuilder sb)
    {
        if (sb.Length > 0)
        {
            sb.AppendLine();
        }
    }

    public static LevelBonusDialog CreateBonusDialog(Rect rect, Talent trait, int lightDismissLayer)
    {
        return UIDialog.CreateDialog<LevelBonusDialog>(GameViewHelper.GetRootObject(), "TraitDetailDialog", new object[]
        {
            rect,
            trait,
            lightDismissLayer
        });
    }
}
