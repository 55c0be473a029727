/// <summary>
/// Holds the ID string of the total run score leaderboard.
/// </summary>
public static class GPGSIds
{
    public const string leaderboard_total_run_score = "YOUR_LEADERBOARD_ID";
}
