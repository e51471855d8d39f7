/*
 * A condition that reports rewardId with value 100 to GameCenterAuthenticator once the player's
 * level (type 1) or city hall level (type 2) reaches requiredLevel, outside tutorial continents.
 */
using System;

public sealed class UnlockCondition
{
   #region Fields

   [StringKey("A")]
   public int conditionType;

   [StringKey("B")]
   public int requiredLevel;

   [StringKey("C")]
   public string rewardId;

   #endregion

   #region Public Methods

   /// <summary>
   /// Does nothing without a player or continent, in a tutorial, or for any other conditionType;
   /// exceptions are logged, not thrown.
   /// </summary>
   public void TryGrantReward()
   {
      try
      {
         if (Player.Current != null && Player.Current.Continent != null &&
             !Player.Current.Continent.IsTutorial)
         {
            // Each call reports again while the level stays at or above requiredLevel.
            switch (conditionType)
            {
               case 1:
                  if (Player.Current.Level >= requiredLevel)
                  {
                     GameCenterAuthenticator.Instance.AuthenticateRecord(rewardId, 100);
                  }

                  break;

               case 2:
                  if (Player.Current.MainCity != null && Player.Current.MainCity.CityHall != null)
                  {
                     if (Player.Current.MainCity.CityHall.Level >= requiredLevel)
                     {
                        GameCenterAuthenticator.Instance.AuthenticateRecord(rewardId, 100);
                     }
                  }

                  break;
            }
         }
      }
      catch (Exception ex)
      {
         DebugLog.LogException(ex);
      }
   }
   #endregion
}
