// Stand-in for the Play Games leaderboard service: scores per leaderboard and user (one each, the last
// reported) kept in <EngineHost.DataFolder>/leaderboards.json, ranked by value for a time span.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames
{
    public static class LeaderboardStore
    {
        class Entry
        {
            public string userId { get; set; }
            public string userName { get; set; }
            public long value { get; set; }
            public DateTime date { get; set; }
        }

        static Dictionary<string, List<Entry>> boards;
        static string loadedFrom;

        static LeaderboardStore()
        {
            EngineHost.OnReset += () => boards = null;
        }

        static string FilePath => EngineHost.DataFolder == null ? null : Path.Combine(EngineHost.DataFolder, "leaderboards.json");

        static Dictionary<string, List<Entry>> Boards()
        {
            string path = FilePath;
            if (boards == null || path != loadedFrom)
            {
                loadedFrom = path;
                boards = path != null && File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, List<Entry>>>(File.ReadAllText(path))
                    : new Dictionary<string, List<Entry>>();
            }
            return boards;
        }

        /// <summary>Host call: sets the user's score on the leaderboard, dated now.</summary>
        public static void AddScore(string leaderboardId, string userId, string userName, long value)
        {
            List<Entry> list;
            if (!Boards().TryGetValue(leaderboardId, out list))
            {
                boards[leaderboardId] = list = new List<Entry>();
            }
            // Each report replaces the user's earlier entry, even with a lower value, whereas Play
            // Games keeps the best score.
            list.RemoveAll(e => e.userId == userId);
            list.Add(new Entry { userId = userId, userName = userName, value = value, date = DateTime.Now });
            if (FilePath != null)
            {
                Directory.CreateDirectory(EngineHost.DataFolder);
                File.WriteAllText(FilePath, JsonSerializer.Serialize(boards, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        /// <summary>The scores within the time span, highest first, ranked from 1.</summary>
        internal static List<PlayGamesScore> Ranked(string leaderboardId, LeaderboardTimeSpan span, LeaderboardCollection collection)
        {
            DateTime today = DateTime.Now.Date;
            // Days and weeks start at local midnight here, with the week from Sunday; Play Games
            // resets them on Pacific time.
            DateTime since = span == LeaderboardTimeSpan.Daily ? today
                : span == LeaderboardTimeSpan.Weekly ? today.AddDays(-(int)today.DayOfWeek) : DateTime.MinValue;
            List<Entry> list;
            Boards().TryGetValue(leaderboardId ?? string.Empty, out list);
            // The Social collection yields only the local player here; on Play Games it holds the
            // player's friends.
            return (list ?? new List<Entry>())
                .Where(e => e.date >= since && (collection == LeaderboardCollection.Public || e.userId == PlayGamesPlatform.LocalUserId))
                .OrderByDescending(e => e.value)
                .Select((e, i) => new PlayGamesScore(e.userId, e.value, i + 1))
                .ToList();
        }

        /// <summary>The latest name a user reported under, on any leaderboard; null if unknown.</summary>
        internal static string UserName(string userId)
        {
            if (userId == PlayGamesPlatform.LocalUserId)
            {
                return PlayGamesPlatform.LocalUserName;
            }
            return Boards().Values.SelectMany(l => l).Where(e => e.userId == userId)
                .OrderByDescending(e => e.date).Select(e => e.userName).FirstOrDefault();
        }
    }
}
