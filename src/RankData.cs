/*
 * Asset for one rank: its number, title, XP threshold, and shard and bit rewards with their icons.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/Rank")]
public class RankData : ScriptableObject {

    public int rank;
    public string title;
    public int cumulativeXP;
    public Sprite shardIcon;
    public int shardValue;
    public Sprite bitIcon;
    public int bitValue;
}
