/*
 * Holds the player profile from the server plus one data record per platform. MonopolyBucks is
 * checked against a masked copy. OnAfterDeserialize stores the public value XORed with MB_XOR in
 * _monopolyBucks. The getter unmasks that copy and compares it with the public field. On a
 * mismatch it flags a cheat and returns 0. CurrentWorld is cached in memory and kept in local
 * settings under a key built from the player id.
 */
using SyneMex.ServerComs.Models;
using UnityEngine;
using System.Linq;
using System;
using JetBrains.Annotations;
using CYNOVIA.Stats;
using CYNOVIA.Utils;
using SyneMex.Utils;

namespace CYNOVIA.Models
{
    /// <summary>
    /// A struct, so each PlatformPlayerDataModel field and every return value is a separate copy.
    /// </summary>
    [Serializable]
    public struct PlatformPlayerDataModel
    {
        public string fbid;
        public string uuid;
        public int lifetimeSessions;
        public int sessionSpins;
        public string installDate;
        public string lastPurchaseDate;
        public string lastSessionDate;
        public string lastActiveDate;
        public string lastLoginDate;
        
        //These getters will set the variable to 1970-01-01 if it is null, or convert it to a date
        public DateTime InstallDate { get { return Convert.ToDateTime( installDate ?? "1970-01-01 00:00:00" ); } }
        /// <summary>
        /// Convert.ToDateTime parses with the current culture and throws on a string it cannot
        /// parse.
        /// </summary>
        public DateTime LastPurchaseDate { get { return Convert.ToDateTime( lastPurchaseDate ?? "1970-01-01 00:00:00" ); } }
        public DateTime LastSessionDate { get { return Convert.ToDateTime( lastSessionDate ?? "1970-01-01 00:00:00" ); } }
        public DateTime LastActiveDate { get { return Convert.ToDateTime( lastActiveDate ?? "1970-01-01 00:00:00" ); } }
        public DateTime LastLoginDate { get { return Convert.ToDateTime( lastLoginDate ?? "1970-01-01 00:00:00"); } }
    }

    public class PlayerModel : BaseModel<PlayerModel>
    {
        public const string SECURITY_HASH = "SECURITY HASH OVERRIDE OVERRIDE OVERRIDE";
        public const long MB_XOR = 36628799655369475L; //To do a pseudo integrity check against MBs. There are ways to hack this, but it's better than nothing.
        const string CURRENT_WORLD = "CURRENT_WORLD";
        /// <summary>
        /// 0 means not yet loaded; the getter then reads it from settings.
        /// </summary>
        int _currentWorld;
        public int id;
        public int guestId;
        public int globalId;
        public string firstName;
        public string lastName;
        public string fullName;
        public string email;

        public long credits;
        public int monopolyBucks;
        public long xp;
        public string anonymousName;
        public long mxp;
        public int maximumLevel;
        public bool allowMaxLevel;

        public int level;
        public long nextLevelXp;

        public string syslogServer;

        public int activeTokenId;
        public int[] tokens;

        public int lastPlayedSlotId;
        public int lastOwnedPlayedSlotId;

        public PlatformPlayerDataModel facebook;
        public PlatformPlayerDataModel android;
        public PlatformPlayerDataModel iOS;
        public PlatformPlayerDataModel kindle;

        public int totalLifetimeSpins;
        public int totalPurchaseCount;

        public int coinsFromMerge;

        public bool isSpender;
        public bool canCheat;

        public int totalLifetimeSessions;
        public string lastSessionDate;

        public int lastSessionSpins;

        public bool FirstTimePlay { get { return totalLifetimeSpins == 0; } }

        public string FullName { get { return string.Format( "{0} {1}", firstName, lastName ); } }

        public bool PreviouslyLoggedIntoFacebook { get { return !string.IsNullOrEmpty( facebook.fbid ); } }

        /// <summary>
        /// Only a positive id counts as logged in.
        /// </summary>
        public bool IsLoggedIn { get { return id > 0; } }

        /// <summary>
        /// Display values kept apart from credits and monopolyBucks; nothing in this class updates
        /// them.
        /// </summary>
        public long CreditsDisplay;
        public int MonopolyBucksDisplay;

        /// <summary>
        /// Example: xp 250 with nextLevelXp 1000 gives 0.25; a nextLevelXp of 0 gives infinity or
        /// NaN.
        /// </summary>
        public float LevelProgress { get { return ( float )xp / ( float )nextLevelXp; } }

        public float LobbyScroll = -30f;
        /// <summary>
        /// Starts equal to the mask, so it unmasks to 0 and matches a default monopolyBucks of 0.
        /// </summary>
        long _monopolyBucks = MB_XOR;

        public int CurrentWorld
        {
            get
            {
                if( _currentWorld == 0 )
                    _currentWorld = Settings.GetInt( string.Format( "{0}_{1}", id, CURRENT_WORLD ), 1 );

                return _currentWorld;
            }
            set
            {
                _currentWorld = value;
                // Every set writes and saves the setting at once.
                Settings.SetInt( string.Format( "{0}_{1}", id, CURRENT_WORLD ), _currentWorld );
                Settings.Save();
            }
        }

        public bool IsMaxLevel
        {
            get
            {
                return level >= maximumLevel;
            }
        }

        public int MonopolyBucks
        {
            get
            {
                // Example: monopolyBucks 50 was stored as 50 XOR mask, which unmasks to 50 and
                // passes. A later change of the public field to 60 without re-masking fails this
                // check.
                if( monopolyBucks != ( _monopolyBucks ^ MB_XOR ) )
                {
                    StatsManager.IsCheater = true;
                    Debug.LogError( "Monopoly Bucks have been hacked!" );
                    Stat.ErrorCheatDetected( "MonopolyBucks Modified" );
                    return 0;
                }

                return ( int )( _monopolyBucks ^ MB_XOR );
            }
        }

        public int MaximumLevel
        {
            get
            {
                return maximumLevel;
            }
        }

        public PlatformPlayerDataModel GetPlatformDataModel()
        {
            // android is the fallback for any platform the switch doesn't list.
            PlatformPlayerDataModel platformData = android;

            switch( PlatformUtil.GetPlatform() )
            {
                case Platform.facebook:
                    platformData = facebook;
                    break;
                case Platform.android:
                    platformData = PlatformUtil.IsKindleDevice() ? kindle : android;
                    break;
                case Platform.iOS:
                    platformData = iOS;
                    break;
            }

            return platformData;
        }

        public bool HasPurchasedToken( int tokenId )
        {
            // tokens must be non-null.
            return tokens.Contains( tokenId );
        }

        public override void OnAfterDeserialize()
        {
            // Re-masks only when the copy is out of sync, so after this a matching public value
            // passes the getter's check.
            if( monopolyBucks != ( _monopolyBucks ^ MB_XOR ) )
                _monopolyBucks = monopolyBucks ^ MB_XOR;
        }
    }
}
