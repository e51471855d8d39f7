/*
 * Describes one item, with each data field tagged by a StringKey letter and the [Singleton]
 * properties deriving display values from those fields. Name and Description look up their
 * localization keys, and GetById fetches an entry from ConfigTable.Current.
 */
using System;
using Mineria.GUI;

public sealed class ItemInfo
{
    [StringKey("A")]
    public int Id;
    [StringKey("B")]
    public string NameKey;
    [StringKey("C")]
    public string IconName;
    [StringKey("E")]
    public int Cost;
    [StringKey("F")]
    public int MaxStack;
    [StringKey("G")]
    public int Category;
    [StringKey("H")]
    public string DescriptionKey;
    [StringKey("I")]
    public int Flags;
    [StringKey("J")]
    public string Sprite;
    [StringKey("K")]
    public string BackgroundColorCode;
    [StringKey("L")]
    public string Group;

    public ItemInfo()
    {
    }

    [Singleton]
    public string Name
    {
        get { return Localization.Get(this.NameKey); }
    }

    [Singleton]
    public string Description
    {
        get { return Localization.Get(this.DescriptionKey); }
    }

    [Singleton]
    public bool NoShop
    {
        // Flags is a bit set. A value of 5 (binary 101) makes NoShop and ShowIfEnabled true and
        // NoBoost false.
        get { return (this.Flags & 0x1) > 0; }
    }

    [Singleton]
    public bool NoBoost
    {
        get { return (this.Flags & 0x2) > 0; }
    }

    [Singleton]
    public bool ShowIfEnabled
    {
        get { return (this.Flags & 0x4) > 0; }
    }

    [Singleton]
    public UnityEngine.Color32 BackgroundColor
    {
        get
        {
            // This is the fallback color when the code is empty or does not split into four parts.
            UnityEngine.Color32 color = new UnityEngine.Color32(0, 192, 255, 151);
            if (!string.IsNullOrEmpty(this.BackgroundColorCode))
            {
                string[] array = this.BackgroundColorCode.Split(new char[]
                {
                    ','
                });
                if (array != null && array.Length == 4)
                {
                    // The code is read as alpha,red,green,blue, so "200,10,20,30" gives
                    // Color32(10, 20, 30, 200). A part that is not a number from 0 to 255 makes
                    // byte.Parse throw.
                    color = new UnityEngine.Color32(byte.Parse(array[1]), byte.Parse(array[2]), byte.Parse(array[3]), byte.Parse(array[0]));
                }
            }
            return color;
        }
    }

    public static ItemInfo GetById(int id)
    {
        return ConfigTable.Current.GetEntry(id);
    }
}
