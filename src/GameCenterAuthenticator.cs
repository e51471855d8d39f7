/*
 * Keeps a single shared authenticator instance. It remembers a known user id in PlayerPrefs and
 * tracks a current user id in a static field. It also keeps the highest revision submitted per
 * handle. ShouldAuthenticateUser compares the stored id with the current player's GameCenterID.
 * AuthenticateRecord records revisions only while IsAuthenticated is true. Errors in these paths
 * are logged through DebugLog instead of being thrown.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using UnityEngine;

public sealed class GameCenterAuthenticator : ObservableEntity
{
    /// <summary>
    /// Dictionary entry for a handle; Key repeats the dictionary key and Revision holds the highest
    /// value accepted so far.
    /// </summary>
    private sealed class AuthRecord
    {
        public string Key;

        public int Revision;
    }

    private Dictionary<string, GameCenterAuthenticator.AuthRecord> records = new Dictionary<string, GameCenterAuthenticator.AuthRecord>();

    private static GameCenterAuthenticator instance = new GameCenterAuthenticator();

    private static string currentUserId = null;

    public static GameCenterAuthenticator Instance
    {
        get
        {
            return GameCenterAuthenticator.instance;
        }
    }

    public string KnownUserID
    {
        get
        {
            // With a null default, the getter yields null when the key has never been saved.
            return PlayerPrefs.GetString("KnownUserID", null);
        }
        set
        {
            PlayerPrefs.SetString("KnownUserID", value);
            // Save writes the preference at once instead of waiting for the application to quit.
            PlayerPrefs.Save();
        }
    }

    public string CurrentUserID
    {
        get
        {
            return GameCenterAuthenticator.currentUserId;
        }
    }

    public bool ShouldAuthenticateUser
    {
        get
        {
            // Defaults to true, so a missing known id, no current player, a tutorial continent or
            // an empty GameCenterID all lead to authenticating.
            bool result = true;
            try
            {
                // Returns false only when a non-tutorial player has a GameCenterID that differs
                // from the stored KnownUserID.
                if (!string.IsNullOrEmpty(this.KnownUserID) && Player.Current != null && Player.Current.Continent != null && !Player.Current.Continent.IsTutorial && !string.IsNullOrEmpty(Player.Current.GameCenterID) && this.KnownUserID != Player.Current.GameCenterID)
                {
                    result = false;
                }
            }
            catch (Exception ex)
            {
                DebugLog.LogException(ex);
                // Any exception while checking the player state is treated as "do not
                // authenticate".
                result = false;
            }
            return result;
        }
    }

    public bool IsAuthenticated
    {
        get
        {
            return !string.IsNullOrEmpty(GameCenterAuthenticator.currentUserId);
        }
    }

    public void Authenticate()
    {
        try
        {
        }
        catch (Exception ex)
        {
            DebugLog.LogException(ex);
        }
    }

    public void AuthenticateIfEnabled(bool fromSwitch)
    {
        if (fromSwitch)
        {
            try
            {
            }
            catch (Exception ex)
            {
                DebugLog.LogException(ex);
            }
        }
    }

    public void AuthenticateRecord(string handle, int value)
    {
        if (this.IsAuthenticated)
        {
            try
            {
                // Values not greater than the stored revision are dropped. For example, with 5
                // stored, a value of 5 returns here, while 7 goes on to replace it.
                if (this.records.ContainsKey(handle) && this.records[handle].Revision >= value)
                {
                    return;
                }
                this.StoreRecord(handle, value);
            }
            catch (Exception ex)
            {
                DebugLog.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Updates the existing record in place or adds a new one, so there is at most one record per
    /// handle.
    /// </summary>
    private void StoreRecord(string handle, int value)
    {
        if (this.records.ContainsKey(handle))
        {
            this.records[handle].Revision = value;
        }
        else
        {
            this.records.Add(handle, new GameCenterAuthenticator.AuthRecord
            {
                Key = handle,
                Revision = value
            });
        }
    }
}
