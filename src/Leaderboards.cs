/// <summary>
/// Holds the leaderboard row cap and the data for one row.
/// </summary>
public class Leaderboards
{
	public const int MAX_ENTRIES = 100;

	public class LeaderboardEntry
	{
		public int rank;
		public string playerID;
		public string playerName;
		public long score;

		public bool isPlayer;
	}
}
