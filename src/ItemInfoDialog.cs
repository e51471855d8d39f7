/*
 * Builds a light-dismiss, expanding popup next to an anchor rectangle. It shows an item's name and
 * a description made from its attributes, and tints the title by the item's rarity. ShowItemInfo
 * creates the dialog under the root object and passes the anchor, item and dismiss layer along as
 * extra arguments.
 */
using System;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed class ItemInfoDialog : PositionedDialog
{
    protected void _InitializeDialog(Rect anchor, Item item, int dismissLayer)
    {
        _backgroundMode = UIDialog.BackgroundMode.LightDismiss;
        _fullScreenEffect = UIDialog.FullScreenEffect.Disabled;
        _lightDismissLayer = dismissLayer;
        _animation = UIDialog.AnimationType.Expand;
        UILabel titleLabel;
        string description;
        ItemData info = item.Info;
        description = string.Empty;
        // Each attribute formats itself against the item data and empty results are dropped. The
        // separator goes only between kept lines, so attributes giving "A", "" and "B" yield A,
        // separator, B.
        for (int i = 0; i < info.Attributes.Length; i++)
        {
            string line = info.Attributes[i].Format(info);
            if (!string.IsNullOrEmpty(line))
            {
                if (!string.IsNullOrEmpty(description))
                {
                    description += StringTable.Get(-474661372);
                }
                switch (info.Attributes[i].Kind)
                {
                    // Kinds 13 and 14 are wrapped in an extra format string before being appended.
                    case 13:
                    case 14:
                        line = string.Format(StringTable.Get(-474648308), line);
                        break;
                }
                description += line;
            }
        }
        SetContent(anchor, info.NameForInfoDialog, description);
        titleLabel = this.DialogObject.GetChild<UILabel>(new string[]
        {
            StringTable.Get(-474648822),
            StringTable.Get(-474656800),
            StringTable.Get(-474642339)
        });
        // Rarities 0 to 5 each pick a color; rarity 1 and any value outside that range both show
        // white.
        switch (item.Rarity)
        {
            case 0:
                titleLabel.color = GameViewHelper.GetLightGrayColor();
                break;
            case 1:
                titleLabel.color = Color.white;
                break;
            case 2:
                titleLabel.color = GameViewHelper.GetGreenColor();
                break;
            case 3:
                titleLabel.color = GameViewHelper.GetBlueColor();
                break;
            case 4:
                titleLabel.color = GameViewHelper.GetPurpleColor();
                break;
            case 5:
                titleLabel.color = GameViewHelper.GetAmberColor();
                break;
            default:
                titleLabel.color = Color.white;
                break;
        }
    }

    public static ItemInfoDialog ShowItemInfo(Rect anchor, Item item, int dismissLayer)
    {
        return UIDialog.CreateDialog<ItemInfoDialog>(GameViewHelper.GetRootObject(), StringTable.Get(-474661813), anchor, item, dismissLayer);
    }
}
