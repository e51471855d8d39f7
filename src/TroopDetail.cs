/*
 * Draws a unit's level beside a sprite, either as a row of stars or as a text label, and resizes
 * the sprite to fit. Setting the unit or the stars switch redraws everything. Width limit and
 * scale only take effect at the next redraw. Disposal removes the label and every child under the
 * sprite.
 */
using System;
using Mineria.Data;
using UnityEngine;

public sealed class TroopDetail : DisposableObject
{
    const int _defsize = 200;
    UISprite prefab;
    UILabel number;
    bool _shownum = false;
    float _scale = 1f;
    /// <summary>
    /// Upper bound for the sprite width; it starts at 200.
    /// </summary>
    int _width = _defsize;
    GameObject child;
    UnitData _info;

    public TroopDetail(GameObject child)
    {
        this.child = child;
        this.prefab = this.child.GetChild<UISprite>("star_sprite");
    }

    public bool ShowStars()
    {
        return this._shownum;
    }

    public void ShowStars(bool value)
    {
        this._shownum = value;
        this._UpdateGuildPrestigeStars();
    }

    public int MaxWidth()
    {
        return this._width;
    }

    public void MaxWidth(int value)
    {
        // No redraw here; the new width applies the next time ShowStars or Hero is set.
        this._width = value;
    }

    public float Scale()
    {
        return this._scale;
    }

    public void Scale(float value)
    {
        // No redraw here; the new scale applies the next time ShowStars or Hero is set.
        this._scale = value;
    }

    public GameObject Root()
    {
        return this.child;
    }

    public UnitData Hero()
    {
        return this._info;
    }

    public void Hero(UnitData value)
    {
        this._info = value;
        this._UpdateGuildPrestigeStars();
    }

    /// <summary>
    /// These four just forward to the Hero getter and setter, so setting the unit redraws at once.
    /// </summary>
    public UnitData GetUnit() { return Hero(); }
    public UnitData GetGearCount() { return Hero(); }
    public void SetUnit(UnitData value) { Hero(value); }
    public void RearrangeIcons(UnitData value) { Hero(value); }

    protected override void _DisposeInternal()
    {
        ResourceHelper.DestroyAndClear(ref this.number);
        this._DelePresi();
    }

    void _DelePresi()
    {
        // Keeps taking the first child until none are left, which clears the stars and anything
        // else under the sprite.
        while (this.prefab.transform.childCount > 0)
        {
            var obj = this.prefab.transform.GetChild(0).gameObject;
            ResourceHelper.DestroyAndClear(ref obj);
        }
    }

    void _UpdateGuildPrestigeStars()
    {
        this._DelePresi();
        // Running width in pixels; it starts at 20 times the scale, before the first star.
        float length = 20f * this._scale;
        if (this._info != null)
        {
            if (this.ShowStars())
            {
                // At least one star is drawn even for a level of 0 or below.
                int times = Math.Max(1, this._info.level);
                for (int i = 0; i < times; ++i)
                {
                    var star = ResourceHelper.AddResourceChild("star", this.prefab.gameObject);
                    star.transform.localPosition = new Vector3(Mathf.Round(length), 0, 0);
                    star.transform.localScale = Vector3.one * this._scale;
                    // Each star moves the next one 32 times the scale to the right. At scale 1 and
                    // level 3, stars sit at 20, 52 and 84, length ends at 116 and the width
                    // becomes 160.
                    length += 32f * this._scale;
                    UISprite spr = star.GetComponent<UISprite>();
                    if (spr != null)
                    {
                        spr.depth = prefab.depth + 1;
                    }
                }
            }
            else
            {
                // The label is created once and reused on later redraws.
                if (this.number == null)
                {
                    this.number = ResourceHelper.AddResourceChild("Label", this.prefab.gameObject).GetComponent<UILabel>();
                }
                number.transform.localPosition = new Vector3(8, -3, 0);
                number.text = TextHelper.FormatLocalized("G007", new object[] { Math.Max(1, this._info.level) });
                // Length comes from the printed size of the level text; for a hero the label then
                // shows the name instead.
                length = 8 + this.number.printedSize.x;
                if (this._info.IsHero)
                {
                    this.number.text = this._info.Name;
                }
            }
        }
        // Adds 44 to the measured length and caps the result at the width limit.
        this.prefab.width = (int)Math.Min(this._width, length + 44);
    }
}
