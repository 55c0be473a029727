using UnityEngine;

/// <summary>
/// The clue panel: one group of clues per character, only the chosen one shown.
/// </summary>
public class CluesUI : MonoBehaviour
{
    public enum Type
    {
        chad,
        vy,
        hacker
    }

    [SerializeField] private GameObject chadClues;
    [SerializeField] private GameObject vyClues;
    [SerializeField] private GameObject hackerClues;

    public void SetType(Type type)
    {
        chadClues.SetActive(type == Type.chad);
        vyClues.SetActive(type == Type.vy);
        hackerClues.SetActive(type == Type.hacker);
    }
}
