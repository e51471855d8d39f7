/*
 * Wraps an instance of the CommonArmyIconComponent prefab and exposes its widget, badge sprite and
 * two labels through name and description accessors.
 */
using Mineria.GUI;
using UnityEngine;

public sealed class LordListEntry : UIControl
{
    UIWidget _widget;
    UILabel soldierNumLabel;
    UILabel containerLabel;
    UISprite badgeSprite;

    public LordListEntry(GameObject objContainer)
        : base("CommonArmyIconComponent", objContainer)
    {
        badgeSprite = UIObject.GetChild<UISprite>("BadgeBg");

        // Name text lives on the child label called Soldier and description text on the one called
        // World, both looked up once here and reused by every getter and setter.
        soldierNumLabel = UIObject.GetChild<UILabel>("Soldier");
        containerLabel = UIObject.GetChild<UILabel>("World");
        _widget = UIObject.GetComponent<UIWidget>();
    }

    public UIWidget GetWidget()
    {
        return _widget;
    }

    public string GetName()
    {
        return soldierNumLabel.text;
    }

    public void SetName(string value)
    {
        soldierNumLabel.text = value;
    }

    public string GetDescription()
    {
        return containerLabel.text;
    }

    public void SetDescription(string value)
    {
        containerLabel.text = value;
    }

    public UISprite GetIcon()
    {
        return badgeSprite;
    }
}
