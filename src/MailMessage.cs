/*
 * A mail entry that can be observed and sorted. Equality and hashing use Id only. Sorting puts
 * newer mail first. Read and starred states come from Flags, and their setters go through
 * Player.Current.Report before raising change notifications. Two shared placeholder entries, for
 * an empty list and for loading, carry fixed Ids that IsPlaceHolder recognises. They have the
 * earliest possible time, so they sort after all real mail.
 */
using System;
using Mineria.Data;

public sealed class MailMessage : ObservableEntity, IComparable<MailMessage>
{
    [StringKey("ID")]
    public string Id;

    [StringKey("A")]
    public BattleReport Sender;

    [StringKey("B")]
    public DateTime SentAt;

    [StringKey("C")]
    public byte Kind;

    [StringKey("D")]
    public byte Flags;

    [Singleton]
    private bool _isSelected;

    [Singleton]
    private static MailMessage _emptyItem;

    [Singleton]
    private static MailMessage _loadingItem;

    [Singleton]
    public bool IsSelected
    {
        get { return _isSelected; }
        // _SetProperty receives the field by ref, so the change notification is raised from there.
        set { this._SetProperty<bool>(StringTable.Get(-474680665), ref _isSelected, value); }
    }

    [Singleton]
    public bool IsPlaceHolder
    {
        get { return Id == StringTable.Get(-474679789) || Id == StringTable.Get(-474679553); }
    }

    [Singleton]
    public bool IsRead
    {
        // Any nonzero flag value counts as read, including the value 8 that IsStarred checks.
        get { return Flags != 0; }
        set
        {
            // Only a change from unread to read acts; assigning false, or true when already read,
            // does nothing.
            if (IsRead != value && value)
            {
                Player.Current.Report.MarkAsRead(this);
                _NotifyPropertyChanged(StringTable.Get(-474680750));
            }
        }
    }

    [Singleton]
    public bool IsStarred
    {
        get { return Flags == 8; }
        set
        {
            // The notification fires only when the report accepts the change.
            if (IsStarred != value && Player.Current.Report.SetStarred(this, value))
            {
                _NotifyPropertyChanged(StringTable.Get(-474679591));
            }
        }
    }

    [Singleton]
    public bool IsRevivable
    {
        get { return Sender != null && Sender.IsRevivable; }
    }

    public override bool Equals(object obj)
    {
        var other = obj as MailMessage;
        if (other != null)
        {
            // Two messages with the same Id are equal, even if their other fields differ.
            return Id == other.Id;
        }
        return base.Equals(obj);
    }

    public override int GetHashCode()
    {
        if (Id != null)
        {
            return Id.GetHashCode();
        }
        return base.GetHashCode();
    }

    public int CompareTo(MailMessage other)
    {
        // The operands are reversed to sort newest first: if this message was sent at 10:00 and
        // other at 11:00, the result is positive, so this message sorts after other.
        return other.SentAt.CompareTo(SentAt);
    }

    [Singleton]
    public static MailMessage EmptyItem
    {
        get
        {
            if (_emptyItem == null)
            {
                // Created once on first access and then shared. SentAt at DateTime.MinValue keeps
                // it after every real message.
                _emptyItem = new MailMessage { Id = StringTable.Get(-474679789), Kind = 5, SentAt = DateTime.MinValue };
            }
            return _emptyItem;
        }
    }

    [Singleton]
    public static MailMessage LoadingItem
    {
        get
        {
            if (_loadingItem == null)
            {
                _loadingItem = new MailMessage { Id = StringTable.Get(-474679553), Kind = 4, SentAt = DateTime.MinValue };
            }
            return _loadingItem;
        }
    }
}
