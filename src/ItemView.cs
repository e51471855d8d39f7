using Mineria.GUI;
using UnityEngine;

public sealed class ItemView : VirtualizedListItem2Base
{
    private UILabel titleLabel;
    private UILabel descriptionLabel;
    private UIPrefabLoader prefabLoader;

    public ItemView(GameObject argParent)
        : base(StringTable.igx(-474639067), argParent)
    {
        titleLabel = UIObject.GetChild<UILabel>(StringTable.igx(-474639079));
        descriptionLabel = UIObject.GetChild<UILabel>(StringTable.igx(-474638871));
        prefabLoader = UIObject.GetChild<UIPrefabLoader>(StringTable.igx(-474638855));
        UIObject.GetChild(StringTable.igx(-474632861), StringTable.igx(-474640013)).GetEventListener().onClick = OnItemClicked;
    }

    public override void MeasureSize(object argData)
    {
        UpdateContent(argData);
    }

    public override int Width
    {
        get
        {
            return Item.width;
        }
        set
        {
            Item.width = value;
            _UpdateItem();
        }
    }

    public override int Height
    {
        get
        {
            return Item.height;
        }
        set
        {
        }
    }

    protected override void _UpdateButton()
    {
    }

    protected override void _UpdateItem()
    {
        UpdateContent(Data);
    }

    private void UpdateContent(object argData)
    {
        if (argData is GiftTemplate)
        {
            GiftTemplate gift = argData as GiftTemplate;
            titleLabel.text = gift.TitleText.Localize();
            descriptionLabel.text = gift.DescriptionText.Localize();
            prefabLoader.Prefab = gift.Key;
        }
        else if (argData is QuestStateMessage)
        {
            QuestStateMessage message = argData as QuestStateMessage;
            titleLabel.text = message.TitlePhrase.Localize();
            descriptionLabel.text = message.DescriptionPhrase.Localize();
            prefabLoader.Prefab = message.Name;
        }
    }

    private void OnItemClicked(GameObject argObject)
    {
        if (Data is GiftTemplate)
        {
            ReferralGiftDialog.OpenReferralGift((Data as GiftTemplate).Reward).SetHeaderText((Data as GiftTemplate).TitleText.Localize());
        }
        else if (Data is QuestStateMessage)
        {
            ReferralGiftDialog.OpenReferralGift((Data as QuestStateMessage).Category).SetHeaderText((Data as QuestStateMessage).TitlePhrase.Localize());
        }
    }
}
