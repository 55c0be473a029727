// Stand-in for Google Play Games' GooglePlayGames.BasicApi types used by leaderboard loads.
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames.BasicApi
{
    public enum LeaderboardStart { TopScores = 1, PlayerCentered = 2 }
    public enum LeaderboardCollection { Public = 1, Social = 2 }
    public enum LeaderboardTimeSpan { Daily = 1, Weekly = 2, AllTime = 3 }
    public enum ResponseStatus { Success = 1, SuccessWithStale = 2, NotAuthorized = -3 }

    /// <summary>
    /// Status and scores only; Play Games also gives player score and page tokens.
    /// </summary>
    public class LeaderboardScoreData
    {
        internal LeaderboardScoreData(ResponseStatus status)
        {
            Status = status;
        }

        public bool Valid => Status == ResponseStatus.Success || Status == ResponseStatus.SuccessWithStale;
        public ResponseStatus Status { get; }
        public IScore[] Scores { get; internal set; } = new IScore[0];
    }
}
