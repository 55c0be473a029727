/*
 * Fills one leaderboard row with a medal for the top ranks, an alternating background colour, a
 * marker for the local player, and the rank, name and score text.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class LeaderboardPlayerEntryUI : MonoBehaviour 
{
	[SerializeField] private Text rank;
	[SerializeField] private Text ninjaName;
	[SerializeField] private Text score;

    [SerializeField] private Color c1;
    [SerializeField] private Color c2;

    [SerializeField] private Image bg;

	[SerializeField] private Image medal;
	[SerializeField] private Sprite goldSprite;
	[SerializeField] private Sprite silverSprite;
	[SerializeField] private Sprite bronzeSprite;

	[SerializeField] private GameObject isPlayer;

	public void Set(int _rank, string _ninjaName, long _score, bool _isPlayer)
	{
		// Ranks 1 and 2 get gold and silver; every other rank under 4, including 3 and any zero or
		// negative rank, gets bronze.
		if (_rank < 4)
		{
			medal.gameObject.SetActive(true);
			if (_rank == 1) 
			{
				medal.sprite = goldSprite;
			}
			else if (_rank == 2)
			{
				medal.sprite = silverSprite;
			} 
			else 
			{
				medal.sprite = bronzeSprite;
			}
		}
		else
		{
			medal.gameObject.SetActive(false);
		}

		isPlayer.SetActive(_isPlayer);

		// Even ranks use c1 and odd ranks use c2, so rank 1 gets c2, rank 2 gets c1, and so on.
		bg.color = _rank % 2 == 0 ? c1 : c2;

		ninjaName.text = _ninjaName;
		// N0 adds group separators and no decimals, so 20000 becomes "20,000" under an en-US
		// culture.
		score.text = _score.ToString("N0");
		rank.text = _rank.ToString();
	}
}
