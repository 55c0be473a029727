/*
 * Asset, created from the Data menu, that holds one Stats entry of board and flow settings for
 * each level.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/CTCDifficulty")]
public class CTCDifficultyData : ScriptableObject
{
    [System.Serializable]
    public struct Stats
    {
        public int boardSize;
        public float speedMultiplier;
        public int fixedTiles;
        public float delayBeforeFlowStarts;
    }

    public Stats[] levels;
}
