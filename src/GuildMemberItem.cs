/*
 * A row for a virtualized list that shows one guild member's name, rank icon and a stats value.
 * The list hands it data through Data. When that data is an ObservableEntity, the row subscribes
 * to its change events and redraws on every property change. It unsubscribes when the data is
 * replaced or the row is disposed. Index and Total are only stored.
 */
using System;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using SH.GUI;
using UnityEngine;

public sealed class GuildMemberItem : UIControl, IVirtualizedListItem
{
  /// <summary>
  /// showAsDuration chooses between a time formatted from seconds and a formatted number for the
  /// stats value. The name label is found under the rank sprite and the value label by a two-step
  /// child path.
  /// </summary>
  public GuildMemberItem(GameObject parent, bool showAsDuration) : base(StringTable.Get(-474662315), parent)
  {
    this.item = base.UIObject.GetComponent<UIWidget>();
    this.showAsDuration = showAsDuration;
    this.rankSprite = base.UIObject.GetChild<UISprite>(StringTable.Get(-474635681));
    this.nameLabel = this.rankSprite.GetChild<UILabel>(new object[]
    {
      StringTable.Get(-474624785)
    });
    this.valueLabel = base.UIObject.GetChild<UILabel>(new object[]
    {
      StringTable.Get(-474639957),
      StringTable.Get(-474624785)
    });
  }

  public UIWidget Item
  {
    get
    {
      return this.item;
    }
  }

  public object Data
  {
    get
    {
      return this.data;
    }
    set
    {
      // The comparison is by reference, so assigning the same object again neither resubscribes
      // nor redraws. The old object is detached before the field changes, because DetachData reads
      // the field.
      if (this.data != value)
      {
        this.DetachData();
        this.data = value;
        this.AttachData();
        this.UpdateView();
      }
    }
  }

  public int Index
  {
    get
    {
      return this.index;
    }
    set
    {
      if (this.index != value)
      {
        this.index = value;
      }
    }
  }

  public int Total
  {
    get
    {
      return this.total;
    }
    set
    {
      if (this.total != value)
      {
        this.total = value;
      }
    }
  }

  protected override void _DisposeInternal()
  {
    // Setting Data to null removes the handler, so a live entity no longer calls into a disposed
    // row.
    this.Data = null;
    base._DisposeInternal();
  }

  private void AttachData()
  {
    ObservableEntity observableEntity = this.data as ObservableEntity;
    if (observableEntity == null)
    {
      return;
    }
    observableEntity.PropertyChanged += this.OnDataPropertyChanged;
  }

  private void DetachData()
  {
    ObservableEntity observableEntity = this.data as ObservableEntity;
    if (observableEntity == null)
    {
      return;
    }
    observableEntity.PropertyChanged -= this.OnDataPropertyChanged;
  }

  private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    this.UpdateView();
  }

  private void UpdateView()
  {
    // Data that is not a GuildMember leaves the labels as they were.
    GuildMember member = this.data as GuildMember;
    if (member != null)
    {
      // A non-negative rank adds the level computed from the member's power to the name; a
      // negative rank shows the name alone.
      this.nameLabel.text = ((member.GuildRank >= 0) ? TextHelper.FormatLocalized(StringTable.Get(-474662386), new object[] { member.Name, Player.ComputeLevel(member.Power) }) : member.Name);
      this.rankSprite.spriteName = Guild.GetRankKey(member.GuildRank);
      this.valueLabel.text = ((!this.showAsDuration) ? member.StatsValue.ToString(StringTable.Get(-474631807)) : TextHelper.FormatSeconds((float)member.StatsValue));
      // A member on a different continent from the current player gets the continent name added
      // around the name text already built.
      if (member.Continent != null && member.Continent != Player.Current.Continent)
      {
        this.nameLabel.text = string.Format(StringTable.Get(-474643350), member.Continent.DisplayName, this.nameLabel.text);
      }
    }
  }

  private UIWidget item;

  private object data;

  private int index;

  private int total;

  private bool showAsDuration;

  private UILabel nameLabel;

  private UILabel valueLabel;

  private UISprite rankSprite;
}
