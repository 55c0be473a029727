/*
 * Connects the game to Google Play Games leaderboards through Unity's Social API. Start activates
 * the Play Games platform and signs the player in. On success the player's weekly global score is
 * loaded and, if it differs, overwrites the profile's leaderboardScore and its PlayerPrefs copy.
 * The two fetch methods rebuild leaderboardEntries from the weekly top scores and then load player
 * names; callers poll isLeaderboardFetchInProgress and isLeaderboardResultReady to know when the
 * list is complete. SetLeaderboardScore reports a running total built on the profile's stored
 * score.
 */
using GooglePlayGames;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System.Linq;
using UnityEngine.UI;
using static Leaderboards;

public class SocialManager : MonoBehaviour
{
    const string IOS_LEADERBOARD_ID = "TotalRunScore";
    [HideInInspector] public bool isLeaderboardResultReady;
    /// <summary>
    /// Replaced with a new list at the start of every fetch; read it only once
    /// isLeaderboardResultReady is true.
    /// </summary>
    [HideInInspector] public List<LeaderboardEntry> leaderboardEntries;
    [HideInInspector] public bool isLeaderboardFetchInProgress;

    private void Start()
    {
        // Activate makes Play Games the active Social platform, so the Social calls in this class
        // go through it.
        PlayGamesPlatform.Activate();
        PlayGamesPlatform.DebugLogEnabled = true;
        Social.localUser.Authenticate(ProcessAuthentication);
    }

    public void Authenticate()
    {
        Social.localUser.Authenticate(ProcessAuthentication);
    }

    private void ProcessAuthentication(bool success)
    {
        if (success)
        {
            Debug.Log("Authenticated");
            OnAuthenticate();
        }
        else
        {
            Debug.Log("Failed to authenticate");
        }
    }

    private void OnAuthenticate()
    {
        ILeaderboard lb = PlayGamesPlatform.Instance.CreateLeaderboard();
        lb.id = GetLeaderboardID();
        lb.timeScope = TimeScope.Week;
        lb.userScope = UserScope.Global;
        // Filtering to the local user's id means only localUserScore matters in the result.
        lb.SetUserFilter(new string[]{Social.localUser.id});

        lb.LoadScores(ok => {
            if (ok)
            {
                // The server value wins in either direction: with 1200 on the board and 900 saved
                // locally, the profile becomes 1200. The long score is cast to int.
                if (lb.localUserScore.value != GameManager.instance.playerProfile.leaderboardScore)
                {
                    Debug.Log("Resolving score mismatch between player prefs and leaderboard score");
                    GameManager.instance.playerProfile.leaderboardScore = (int)lb.localUserScore.value;
                    PlayerPrefs.SetInt("leaderboardScore", (int)lb.localUserScore.value);
                }
            }
            else
            {
                Debug.Log("Failed to resolve mismatch");
            }
        });
    }

    public void GetLeaderboardEntriesIOS()
    {
        // Flags are set before the asynchronous load. On failure or an empty board they flip to
        // done with an empty list; otherwise they stay in progress until the names have loaded.
        isLeaderboardFetchInProgress = true;
        isLeaderboardResultReady = false;
        leaderboardEntries = new List<LeaderboardEntry>();
        
        ILeaderboard lb = Social.CreateLeaderboard();
        lb.id = GetLeaderboardID();
        lb.userScope = UserScope.Global;
        lb.timeScope = TimeScope.Week;
        lb.range = new Range(1, MAX_ENTRIES); //max scores loaded
        
        lb.LoadScores(ok => {
            if (ok)
            {
                if (lb.scores.Length > 0)
                {
                    foreach (var score in lb.scores)
                    {
                        LeaderboardEntry entry = new LeaderboardEntry 
                        {
                            playerID = score.userID,
                            rank = score.rank, 
                            score = score.value, 
                            isPlayer = score.userID == Social.localUser.id
                        };
                        leaderboardEntries.Add(entry);
                    }
                    GetUsernamesIOS();
                }
                else
                {
                    isLeaderboardFetchInProgress = false;
                    isLeaderboardResultReady = true;
                }
            }
            else
            {      
                isLeaderboardFetchInProgress = false;
                isLeaderboardResultReady = true;
            }
        });
    }
    
    public void GetLeaderboardEntriesAndroid()
    {
        isLeaderboardFetchInProgress = true;
        isLeaderboardResultReady = false;
        leaderboardEntries = new List<LeaderboardEntry>();
        
        // Loads the top public scores of the weekly board, up to MAX_ENTRIES, starting at rank 1.
        PlayGamesPlatform.Instance.LoadScores(
            GetLeaderboardID(),
            GooglePlayGames.BasicApi.LeaderboardStart.TopScores,
            MAX_ENTRIES, // max scores loaded
            GooglePlayGames.BasicApi.LeaderboardCollection.Public,
            GooglePlayGames.BasicApi.LeaderboardTimeSpan.Weekly,
            (data) =>
        {
            if (data.Valid)
            {
                if (data.Scores.Length > 0)
                {
                    foreach (var score in data.Scores)
                    {
                        LeaderboardEntry entry = new LeaderboardEntry
                        {
                            playerID = score.userID,
                            rank = score.rank, 
                            score = score.value, 
                            isPlayer = score.userID == PlayGamesPlatform.Instance.localUser.id
                        };
                        leaderboardEntries.Add(entry);
                    }
                    GetUsernamesAndroid();
                }
                else
                {
                    isLeaderboardFetchInProgress = false;
                    isLeaderboardResultReady = true;
                }
            }
            else
            {      
                isLeaderboardFetchInProgress = false;
                isLeaderboardResultReady = true;
            }
        });
    }

    private void GetUsernamesIOS()
    {
        string[] playerIDs = new string[leaderboardEntries.Count];
        for (int i = 0; i < playerIDs.Length; i++)
        {
            playerIDs[i] = leaderboardEntries[i].playerID;
        }
        
        // Names are assigned by position, so this relies on users coming back in the same order as
        // playerIDs; entries past users.Length get no name.
        Social.LoadUsers(playerIDs, users => {
            for (int i = 0; i < users.Length; i++)
            {
                leaderboardEntries[i].playerName = users[i].userName;
            }
            isLeaderboardResultReady = true;
            isLeaderboardFetchInProgress = false;
        });
    }
    
    private void GetUsernamesAndroid()
    {
        if (leaderboardEntries.Count > 0)
        {
            // When the local player is outside the loaded top scores, an entry with the profile's
            // saved score is added, the list is re-sorted by score and every rank is renumbered
            // from 1. For example, scores 900 and 500 plus the player's 700 give ranks 1, 2 and 3,
            // with the player second.
            if (!leaderboardEntries.Any(x => x.playerID == Social.localUser.id))
            {
                // The player is not in the leaderboard, create a fake entry to display
                LeaderboardEntry entry = new LeaderboardEntry
                {
                    isPlayer = true,
                    playerID = Social.localUser.id, 
                    rank = 0, // Updated later
                    score = GameManager.instance.playerProfile.leaderboardScore,
                    playerName = Social.localUser.userName
                };
                leaderboardEntries.Add(entry);
                leaderboardEntries = leaderboardEntries.OrderByDescending(e => e.score).ToList();
                // Renumbering replaces the server ranks of all entries, so tied scores get
                // consecutive ranks.
                for (int i = 0; i < leaderboardEntries.Count; i++)
                {
                    leaderboardEntries[i].rank = i + 1;
                }
            }
            else
            {
                print("PLAYER ENTRY ALREADY IN LEADERBOARD");
            }
        }
        
        string[] playerIDs = new string[leaderboardEntries.Count];
        for (int i = 0; i < playerIDs.Length; i++)
        {
            playerIDs[i] = leaderboardEntries[i].playerID;
        }
        
        // Unlike GetUsernamesIOS, names are matched by player id, so the order of users does not
        // matter.
        PlayGamesPlatform.Instance.LoadUsers(playerIDs, users => {
            for (int i = 0; i < leaderboardEntries.Count; i++)
            {
                for (int j = 0; j < users.Length; j++)
                {
                    if (leaderboardEntries[i].playerID == users[j].id)
                    {
                        leaderboardEntries[i].playerName = users[j].userName;
                        break;
                    }
                }
            }
            isLeaderboardResultReady = true;
            isLeaderboardFetchInProgress = false;
        });
    }

    public void SetLeaderboardScore(int _score)
    {
        // The report sends the absolute total: with 1000 saved and _score 250 it reports 1250.
        // Only after success does the profile become 1250 and get saved, so a failed report adds
        // nothing locally.
        Social.ReportScore(GameManager.instance.playerProfile.leaderboardScore + _score, GetLeaderboardID(), success => {
            Debug.Log(success ? "Reported score successfully" : "Failed to report score");
            if (success)
            {
                GameManager.instance.playerProfile.leaderboardScore += _score;
                PlayerPrefs.SetInt("leaderboardScore", GameManager.instance.playerProfile.leaderboardScore);
            }
        });
    }
    
    /// <summary>
    /// Both fetch paths and score reporting use this generated Play Games id.
    /// </summary>
    public string GetLeaderboardID()
    {
        return GPGSIds.leaderboard_total_run_score;
    }
}
