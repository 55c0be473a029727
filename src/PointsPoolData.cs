/*
 * Asset storing an array of Vector2 ranges, created from the Data menu.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/PointsPoolData")]
public class PointsPoolData : ScriptableObject {

    public Vector2[] pointPoolMinMax;
}
