/*
 * A reusable list row that shows a guild member or an applicant. Setting Data moves the
 * property-change subscription from the old object to the new one and redraws the row. Any later
 * change on the data redraws it again, and disposal sets Data to null so the subscription is
 * dropped. Refresh picks the buttons and panels to show from the member's rank type: applicants
 * get the apply panel, ranked members get the rank panel with a name and icon, and every other
 * type gets the full member details.
 */
using System;
using System.ComponentModel;
using Mineria.Data;
using Mineria.GUI;
using SH.Model;
using UnityEngine;

public sealed class GuildMemberListItem2 : UIControl, IVirtualizedListItem
{
   public GuildMemberListItem2(GameObject prefab, ItemSelectedHandler buttonClicked) : base(prefab)
   {
      item = UIObject.GetComponent<UIWidget>();
      nameplate = new LordNameplate(UIObject.GetChild("Player Info"));
      offlineLabel = UIObject.GetChild<UILabel>("Offline");
      // A click passes this row to the handler given by the owning list.
      UIObject.GetEventListener().onClick = go => buttonClicked(this);
   }

   #region Properties

   public UIWidget Item
   {
      get { return item; }
   }

   public object Data
   {
      get { return data; }
      set
      {
         // Only a different object triggers the swap; assigning the same data again does not
         // redraw.
         if (data != value)
         {
            // Detaching first stops the old object from redrawing this row after it is replaced.
            DetachDataHandler();
            data = value;
            AttachDataHandler();
            Refresh();
         }
      }
   }

   public int Index
   {
      get { return index; }
      set { index = value; }
   }

   public int Total
   {
      get { return total; }
      set { total = value; }
   }

   #endregion

   private UIWidget item;

   private object data;

   private int index;

   private int total;

   private LordNameplate nameplate;

   private UILabel offlineLabel;

   private UILabel powerLabel;

   private UILabel honorLabel;

   private UIPrefabLoader portraitLoader;

   private UIButton background;
   #region Constructor & Destructor

   protected override void _DisposeInternal()
   {
      // Going through the property detaches the data handler; Refresh then ignores the null data.
      Data = null;
      base._DisposeInternal();
   }

   #endregion

   #region PropertyChanged Handler

   private void AttachDataHandler()
   {
      // Only ObservableEntity data is watched; other objects are drawn once and not updated after
      // that.
      var entity = data as ObservableEntity;
      if (entity != null)
      {
         entity.PropertyChanged += OnDataPropertyChanged;
      }
   }

   private void DetachDataHandler()
   {
      var entity = data as ObservableEntity;
      if (entity != null)
      {
         entity.PropertyChanged -= OnDataPropertyChanged;
      }
   }

   private void OnDataPropertyChanged(object sender, PropertyChangedEventArgs e)
   {
      Refresh();
   }

   private void Refresh()
   {
      // Anything but a GuildMember, null included, leaves the row as it was.
      if (data is GuildMember)
      {
         var gm = data as GuildMember;
         switch (gm.rank)
         {
            case GuildMemberType.Apply:
               {
                  // Applicants: all action buttons are hidden and the apply panel is shown.
                  UIObject.GetChild("Btn_Kick").SetActive(false);
                  UIObject.GetChild("Btn_Dissolve").SetActive(false);
                  UIObject.GetChild("Btn_Accept").SetActive(false);
                  UIObject.GetChild("Apply_Panel").SetActive(true);
                  UIObject.GetChild("GuildRank_Panel").SetActive(false);
               }
               break;
            case GuildMemberType.Rank:
               {
                  UIObject.GetChild("Btn_Kick").SetActive(false);
                  UIObject.GetChild("Btn_Dissolve").SetActive(false);
                  UIObject.GetChild("Btn_Accept").SetActive(false);
                  UIObject.GetChild("Apply_Panel").SetActive(false);
                  UIObject.GetChild("GuildRank_Panel").SetActive(true);

                  // Rank name and icon come from GuildRank; any other GuildRank value leaves the
                  // reused row's previous text and icon.
                  switch (gm.GuildRank)
                  {
                     case GuildRank.Staff:
                        {
                           UIObject.GetChild<UILabel>("GuildRank_Panel", "RankName").text = Localization.Get("ChangeRank_1");
                           UIObject.GetChild<UISprite>("GuildRank_Panel", "ChangeRankIcon").spriteName = "guild_rank_staff";
                           break;
                        }
                     case GuildRank.Secretary:
                        {
                           UIObject.GetChild<UILabel>("GuildRank_Panel", "RankName").text = Localization.Get("ChangeRank_2");
                           UIObject.GetChild<UISprite>("GuildRank_Panel", "ChangeRankIcon").spriteName =
                              "guild_rank_assistant";
                           break;
                        }
                     case GuildRank.Vice:
                        {
                           UIObject.GetChild<UILabel>("GuildRank_Panel", "RankName").text = Localization.Get("ChangeRank_3");
                           UIObject.GetChild<UISprite>("GuildRank_Panel", "ChangeRankIcon").spriteName =
                              "guild_rank_viceowner";
                           break;
                        }
                     case GuildRank.Master:
                        {
                           UIObject.GetChild<UILabel>("GuildRank_Panel", "RankName").text = Localization.Get("ChangeRank_4");
                           UIObject.GetChild<UISprite>("GuildRank_Panel", "ChangeRankIcon").spriteName =
                              "guild_rank_owner";
                           break;
                        }
                  }
               }
               break;
            default:
               {
                  // Every other rank type: the kick and accept buttons are shown and the member
                  // details are filled in.
                  UIObject.GetChild("Btn_Kick").SetActive(true);
                  UIObject.GetChild("Btn_Accept").SetActive(true);
                  UIObject.GetChild("Apply_Panel").SetActive(false);
                  UIObject.GetChild("GuildRank_Panel").SetActive(false);

                  nameplate.SetShowContinentName(true);

                  nameplate.SetLordInfo(gm.Lord);

                  portraitLoader.Prefab = gm.PortraitPrefab;

                  honorLabel.text = gm.Honor.ToString("N0");
                  // Shows the level computed from Power rather than the raw value.
                  powerLabel.text = Player.ComputeLevel(gm.Power).ToString();
                  // The offline text is built from TimeHelped formatted as seconds.
                  offlineLabel.text = string.Format(Localization.Get("GUILD_MEMBER_OFFLINE"), TextHelper.FormatSeconds((float)gm.TimeHelped));

                  // Plain members get the bar background and hide dissolve; any other rank type
                  // reaching here gets the blue background and shows dissolve.
                  if (gm.rank == GuildMemberType.Member)
                  {
                     string bg;
                     background.disabledSprite = bg = "ch_title_bar2";
                     background.pressedSprite = bg;
                     background.GetChild<UISprite>("New_Label").spriteName = "guild_member_tip1";

                     UIObject.GetChild("Btn_Dissolve").SetActive(false);
                  }
                  else
                  {
                     string bg;
                     background.disabledSprite = bg = "btn_blue";
                     background.pressedSprite = bg;
                     background.GetChild<UISprite>("New_Label").spriteName = "guild_member_tip2";

                     UIObject.GetChild("Btn_Dissolve").SetActive(true);
                  }

                  // The online state is shown only to a player in the same guild who holds
                  // permission 2048; otherwise it stays empty.
                  var onlineState = string.Empty;
                  if (gm.guild != null && Player.Current.IsSameGuild(gm.guild) &&
                      Player.Current.HasGuildPermission(2048))
                  {
                     onlineState = gm.OnlineState;
                  }

                  var label = UIObject.GetChild("Lb_Online_State");
                  // An empty state puts the label container at y −8, a non-empty one at −18.
                  label.transform.localPosition = string.IsNullOrEmpty(onlineState)
                     ? (new Vector3(0f, -8f, 0f))
                     : (new Vector3(0f, -18f, 0f));
                  label.GetChild<UILabel>("Lb_Online").text = onlineState;

                  // A selected row copies its pressed sprite into hover and normal, so it keeps
                  // the pressed look.
                  if (gm.IsSelected)
                  {
                     string bg;
                     background.hoverSprite = bg = background.pressedSprite;
                     background.normalSprite = bg;
                  }
                  else
                  {
                     background.normalSprite = "ch_title_bar";
                  }
               }

               break;
         }
      }
   }

   #endregion

   #region Nested type: ItemSelectedHandler

   /// <summary>
   /// Called with the row that was clicked.
   /// </summary>
   public delegate void ItemSelectedHandler(GuildMemberListItem2 item);
   #endregion
}
