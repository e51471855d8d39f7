/*
 * Shows one continent section. It sizes the widget at 128 units per section cell and writes the
 * kingdom name. It then fills or hides three child label groups, depending on whether the current
 * section has an owning guild and whether the kingdom age is hidden in the game settings. All work
 * happens in SetSection; GetSection returns the last value passed, including null.
 */
using System;

/// <summary>
/// Container class representing a kingdom section control.
/// </summary>
public sealed class KingdomSectionControl : Mineria.GUI.UIControl
{
    private Continent _cacheInfo;

    /// <summary>
    /// Creates and initializes the control.
    /// </summary>
    /// <param name="parent">The object that acts as the container for this component.</param>
    public KingdomSectionControl(UnityEngine.GameObject parent) : base(StringTable.Get(-474641696), parent)
    {
    }

    /// <summary>
    /// Gets the continent info.
    /// </summary>
    /// <returns>The continent shown by this control.</returns>
    public Continent GetSection()
    {
        return (_cacheInfo);
    }

    /// <summary>
    /// Sets the continent info.
    /// </summary>
    /// <param name="value">The continent to show.</param>
    public void SetSection(Continent value)
    {
        _cacheInfo = value;
        // A null value is stored, but the widget keeps whatever it last showed.
        if (_cacheInfo != null)
        {
            //- Set the size.
            UIWidget sz = UIObject.GetComponent<UIWidget>();
            // A section 3 cells wide and 2 high gives a 384 by 256 widget.
            sz.width = (_cacheInfo.ContinentSectionWidth * 128);
            sz.height = (_cacheInfo.ContinentSectionHeight * 128);
            UIObject.GetChild<UILabel>(StringTable.Get(-474622288), StringTable.Get(-474624785)).text = _cacheInfo.KingdomNameWithID;

            // With an owning guild, the first label shows the guild's short code and the owner's
            // name and the second shows the guild name. Both take the section's text color, and
            // the third shows the age.
            if (_cacheInfo.CurrentSection != null && _cacheInfo.CurrentSection.ownerGuild != null)
            {
                //- Show the other items.
                UIObject.GetChild(StringTable.Get(-474641701)).SetActive(true);
                UIObject.GetChild(StringTable.Get(-474639587)).SetActive(true);
                UIObject.GetChild(StringTable.Get(-474641715)).SetActive(true);

                UIObject.GetChild<UILabel>(StringTable.Get(-474641701), StringTable.Get(-474624785)).text = String.Format(Localization.Get(StringTable.Get(-474641706)), _cacheInfo.CurrentSection.ownerGuild.GuildShortCode, _cacheInfo.CurrentSection.ownerName);
                UIObject.GetChild<UILabel>(StringTable.Get(-474641701), StringTable.Get(-474624785)).color = _cacheInfo.CurrentSection.TextColor;

                UIObject.GetChild<UILabel>(StringTable.Get(-474639587), StringTable.Get(-474624785)).text = String.Format(StringTable.Get(-474641738), Localization.Get(StringTable.Get(-474641792)), _cacheInfo.CurrentSection.ownerGuild.GuildName);
                UIObject.GetChild<UILabel>(StringTable.Get(-474639587), StringTable.Get(-474624785)).color = _cacheInfo.CurrentSection.TextColor;

                if (GameSettings2.Current.HideKingdomAge)
                {
                    //- Hide the object.
                    UIObject.GetChild(StringTable.Get(-474641715)).SetActive(false);
                }
                else
                {
                    // The age is the server's current time minus Details.jos, formatted as a
                    // duration.
                    UIObject.GetChild<UILabel>(StringTable.Get(-474641715), StringTable.Get(-474624785)).text = String.Format(StringTable.Get(-474641738), Localization.Get(StringTable.Get(-474641555)), TextHelper.FormatDuration(ServerClock.GetServerNow() - _cacheInfo.Details.jos));
                }
            }
            else
            {
                //- Hide these objects.
                UIObject.GetChild(StringTable.Get(-474639587)).SetActive(false);
                UIObject.GetChild(StringTable.Get(-474641715)).SetActive(false);

                if (GameSettings2.Current.HideKingdomAge)
                {
                    //- Hide the object.
                    UIObject.GetChild(StringTable.Get(-474641701)).SetActive(false);
                }
                else
                {
                    UIObject.GetChild<UILabel>(StringTable.Get(-474641701), StringTable.Get(-474624785)).text = String.Format(StringTable.Get(-474641738), Localization.Get(StringTable.Get(-474641555)), TextHelper.FormatDuration(ServerClock.GetServerNow() - _cacheInfo.Details.jos));
                }
            }
        }
    }
}
