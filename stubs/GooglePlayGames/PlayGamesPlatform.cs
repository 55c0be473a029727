// Stand-in for Google Play Games' PlayGamesPlatform (GooglePlayGames): sign-in as the local player named by
// PlayGamesPlatform.LocalUserName (online only), scores reported to and loaded from the LeaderboardStore.
using System;
using System.Collections.Generic;
using System.Linq;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Range = UnityEngine.SocialPlatforms.Range;

namespace GooglePlayGames
{
    public class PlayGamesPlatform : ISocialPlatform
    {
        public const string LocalUserId = "local";

        static PlayGamesPlatform instance;
        readonly PlayGamesLocalUser user;
        bool authenticated;

        static PlayGamesPlatform()
        {
            EngineHost.OnReset += () => instance = null;
        }

        PlayGamesPlatform()
        {
            user = new PlayGamesLocalUser(this);
        }

        /// <summary>The signed-in player's display name.</summary>
        public static string LocalUserName { get; } = "Player";

        /// <summary>
        /// Stored but never read here; in Play Games it turns on the plugin's debug logs.
        /// </summary>
        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance => instance ?? (instance = new PlayGamesPlatform());

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser => user;

        public void Authenticate(Action<bool> callback)
        {
            EngineHost.After(0, () =>
            {
                // Sign-in needs nothing but the host being online, with no account screen, and a
                // made sign-in survives going offline until SignOut.
                authenticated = authenticated || EngineHost.Online;
                callback?.Invoke(authenticated);
            });
        }

        public bool IsAuthenticated()
        {
            return authenticated;
        }

        public void SignOut()
        {
            authenticated = false;
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            bool ok = authenticated;
            if (ok)
            {
                LeaderboardStore.AddScore(board, LocalUserId, LocalUserName, score);
            }
            EngineHost.After(0, () => callback?.Invoke(ok));
        }

        public void LoadScores(string leaderboardId, LeaderboardStart start, int rowCount, LeaderboardCollection collection,
            LeaderboardTimeSpan timeSpan, Action<LeaderboardScoreData> callback)
        {
            LeaderboardScoreData data = new LeaderboardScoreData(authenticated && EngineHost.Online ? ResponseStatus.Success : ResponseStatus.NotAuthorized);
            if (data.Valid)
            {
                List<PlayGamesScore> ranked = LeaderboardStore.Ranked(leaderboardId, timeSpan, collection);
                int mine = ranked.FindIndex(s => s.userID == LocalUserId);
                int first = start == LeaderboardStart.PlayerCentered && mine >= 0 ? Math.Max(0, mine - rowCount / 2) : 0;
                data.Scores = ranked.Skip(first).Take(rowCount).ToArray<IScore>();
            }
            EngineHost.After(0, () => callback?.Invoke(data));
        }

        public void LoadUsers(string[] userIDs, Action<IUserProfile[]> callback)
        {
            IUserProfile[] users = userIDs.Select(id => new { id, name = LeaderboardStore.UserName(id) })
                .Where(u => u.name != null).Select(u => (IUserProfile)new PlayGamesUserProfile(u.name, u.id)).ToArray();
            EngineHost.After(0, () => callback?.Invoke(users));
        }

        public ILeaderboard CreateLeaderboard()
        {
            return new PlayGamesLeaderboard(this);
        }

        public void ShowLeaderboardUI()
        {
            // Only logs, where Play Games opens its leaderboard screen.
            Debug.Log("Play Games: the leaderboard screen is not part of this stand-in");
        }
    }

    public class PlayGamesUserProfile : IUserProfile
    {
        internal PlayGamesUserProfile(string userName, string id)
        {
            this.userName = userName;
            this.id = id;
        }

        public virtual string userName { get; }
        public virtual string id { get; }
    }

    public class PlayGamesLocalUser : PlayGamesUserProfile, ILocalUser
    {
        readonly PlayGamesPlatform platform;

        internal PlayGamesLocalUser(PlayGamesPlatform platform) : base(null, null)
        {
            this.platform = platform;
        }

        public void Authenticate(Action<bool> callback)
        {
            platform.Authenticate(callback);
        }

        public bool authenticated => platform.IsAuthenticated();
        /// <summary>
        /// Always the fixed LocalUserName rather than a signed-in account's name, and empty before
        /// sign-in.
        /// </summary>
        public override string userName => authenticated ? PlayGamesPlatform.LocalUserName : string.Empty;
        public override string id => authenticated ? PlayGamesPlatform.LocalUserId : string.Empty;
    }

    public class PlayGamesScore : IScore
    {
        internal PlayGamesScore(string userId, long value, int rank)
        {
            userID = userId;
            this.value = value;
            this.rank = rank;
        }

        public long value { get; }
        public string userID { get; }
        public int rank { get; }
    }

    public class PlayGamesLeaderboard : ILeaderboard
    {
        readonly PlayGamesPlatform platform;
        string[] userFilter;

        internal PlayGamesLeaderboard(PlayGamesPlatform platform)
        {
            this.platform = platform;
        }

        public string id { get; set; }
        public UserScope userScope { get; set; }
        public Range range { get; set; } = new Range(1, 10);
        public TimeScope timeScope { get; set; }
        public IScore localUserScore { get; private set; }
        public IScore[] scores { get; private set; } = new IScore[0];

        public void SetUserFilter(string[] userIDs)
        {
            userFilter = userIDs;
        }

        public void LoadScores(Action<bool> callback)
        {
            bool ok = platform.IsAuthenticated() && EngineHost.Online;
            if (ok)
            {
                LeaderboardTimeSpan span = timeScope == TimeScope.Today ? LeaderboardTimeSpan.Daily
                    : timeScope == TimeScope.Week ? LeaderboardTimeSpan.Weekly : LeaderboardTimeSpan.AllTime;
                List<PlayGamesScore> ranked = LeaderboardStore.Ranked(id, span,
                    userScope == UserScope.FriendsOnly ? LeaderboardCollection.Social : LeaderboardCollection.Public);
                scores = (userFilter != null
                    ? ranked.Where(s => userFilter.Contains(s.userID))
                    : ranked.Skip(Math.Max(0, range.from - 1)).Take(range.count)).ToArray<IScore>();
                localUserScore = ranked.FirstOrDefault(s => s.userID == PlayGamesPlatform.LocalUserId)
                    ?? new PlayGamesScore(PlayGamesPlatform.LocalUserId, 0, 0);
            }
            EngineHost.After(0, () => callback?.Invoke(ok));
        }
    }
}
