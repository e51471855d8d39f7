/*
 * Holds one message record whose database fields are serialized under short string keys, plus view
 * state for a list UI. The preview properties prefer the custom title or content over the stored
 * one and shorten it for display. Read and starred state come from Flags and are changed through
 * Player.Current.Mail, which raises change notifications after the mail service acts. Equality
 * goes by Id, sorting puts the newest SentAt first, and two lazily built shared instances act as
 * empty and loading placeholders.
 */
using System;

using Mineria.Data;
using Mineria.Utils;

using SH.Model;

public sealed class ArmyData : ObservableEntity, IAssignable, IComparable<ArmyData>
{
#region database

	[StringKey("ID")] public string        Id;
	[StringKey("A")] public LordInfo    Sender;
	[StringKey("B")] public string        Title;
	[StringKey("C")] public string        Content;
	[StringKey("D")] public DateTime    SentAt;
	/// <summary>
	/// IsRead treats any non-zero value as read and IsStarred needs exactly 8, so Flags 8 is both
	/// read and starred while Flags 1 is read only.
	/// </summary>
	[StringKey("E")] public byte            Flags;
	[StringKey("F")] public byte            Status;
	[StringKey("H")] public string        CustomTitle;
	[StringKey("I")] public string        CustomContent;

#endregion database

#region fields

    [Singleton]
    private bool __IsSelected = false;
    [Singleton]
    private static ArmyData _emptyItem;
    [Singleton]
    private static ArmyData _loadingItem;

#endregion fields

#region properties

    [Singleton]
    public string TitlePreview
    {
        get
        {
            // A non-empty CustomTitle overrides Title; an empty result yields string.Empty without
            // calling LimitLengthTo.
            string tTitle = Title;
            if (!string.IsNullOrEmpty(CustomTitle))
                tTitle = CustomTitle;

            return string.IsNullOrEmpty(tTitle) ? string.Empty : tTitle.LimitLengthTo(40);
        }
    }
    [Singleton]
    public string ContentPreview
    {
        get
        {
            string tContent = Content;
            if (!string.IsNullOrEmpty(CustomContent))
                tContent = CustomContent;

            // Line breaks become spaces after shortening so the preview stays on one line, e.g.
            // "Hi\r\nyou" becomes "Hi  you" with two spaces.
            return string.IsNullOrEmpty(tContent) ? string.Empty : tContent.LimitLengthTo(50).Replace('\r', ' ').Replace('\n', ' ');
        }
    }

    [Singleton]
    public bool IsSelected
    {
        get { return __IsSelected; }
        set { _SetProperty("IsSelected", ref __IsSelected, value); }
    }

    [Singleton]
    public bool IsPlaceHolder
    {
        get
        {
            // True for the two shared placeholders, whose Ids come from these same table entries.
            return Id == StringTable.igx(-474682502) || Id == StringTable.igx(-474682560);
        }
    }
    [Singleton]
    public bool IsSent
    {
        get
        {
            return Status == 1;
        }
    }
    [Singleton]
    public bool IsRead
    {
        get
        {
            return Flags != 0;
        }
        set
        {
            // Only a change to true is acted on: the mail service records the read first, then the
            // change is announced.
            if(IsRead != value)
            {
                if (value == true)
                {
                    Player.Current.Mail.MarkAsRead(this);
                    _NotifyPropertyChanged("IsRead");
                }
            }
        }
    }
    [Singleton]
    public bool IsStarred
    {
        get
        {
            return Flags == 8;
        }
        set
        {
            if (IsStarred != value)
            {
                // The change is announced only when TrySetStarred reports true.
                if (Player.Current.Mail.TrySetStarred(this, value))
                    _NotifyPropertyChanged("IsStarred");
            }
        }
    }
    /// <summary>
    /// Shares storage with CustomContent, so setting Language also changes ContentPreview.
    /// </summary>
    [Singleton] public string Language { get { return CustomContent; } set { CustomContent = value; } }
#endregion properties

#region methods

    public override bool Equals(object obj)
    {
        // Two ArmyData instances are equal when their Ids match; other objects use the base
        // comparison.
        ArmyData tOther = obj as ArmyData;
        if (tOther != null)
            return Id == tOther.Id;

        return base.Equals(obj);
    }

    public override int GetHashCode()
    {
        return Id != null ? Id.GetHashCode() : base.GetHashCode();
    }

    public int CompareTo(ArmyData other)
    {
        // Comparing other against this reverses the order, so a later SentAt sorts first and
        // placeholders with DateTime.MinValue sort last; other must not be null.
        return other.SentAt.CompareTo(SentAt);
    }

    /// <summary>
    /// Copies every database field from another ArmyData without raising change notifications;
    /// IsSelected is not copied and a non-ArmyData source is ignored.
    /// </summary>
    public void Assign(object source)
    {
        ArmyData tOther = source as ArmyData;
        if (tOther != null)
        {
            Id            = tOther.Id;
            Sender        = tOther.Sender;
            Title         = tOther.Title;
            Content       = tOther.Content;
            SentAt        = tOther.SentAt;
            Flags         = tOther.Flags;
            Status        = tOther.Status;
            CustomTitle   = tOther.CustomTitle;
            CustomContent = tOther.CustomContent;
        }
    }

#endregion methods

#region static

    [Singleton]
    public static ArmyData EmptyItem
    {
        get
        {
            // Built on first use and shared afterwards, so every caller gets the same instance.
            if (_emptyItem == null)
                _emptyItem = new ArmyData() { Id = StringTable.igx(-474682502), Status = 4, SentAt = DateTime.MinValue };

            return _emptyItem;
        }
    }
    [Singleton]
    public static ArmyData LoadingItem
    {
        get
        {
            if (_loadingItem == null)
                _loadingItem = new ArmyData() { Id = StringTable.igx(-474682560), Status = 3, SentAt = DateTime.MinValue };

            return _loadingItem;
        }
    }

#endregion static
}
