/*
 * Asset, created from the Data menu, that stores one integer array.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/ContinueBitCostData")]
public class ContinueBitCostData : ScriptableObject
{
    public int[] list;
}
