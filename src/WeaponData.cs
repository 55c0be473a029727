/*
 * Asset holding one weapon's display text, icon, unlock rank, price and coming-soon flag.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/WeaponData")]
public class WeaponData : ScriptableObject
{
    public string title, rarity, description;
    public int unlocksAtRank;
    public Sprite icon;
    public bool isComingSoon;
    public int cost;
}
