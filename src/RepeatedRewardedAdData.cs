/*
 * Asset listing the rewards handed out for successive rewarded ads, with one configuration per ad
 * in order.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Data/RepeatedRewardedAdConfiguration")]
public class RepeatedRewardedAdData : ScriptableObject {

    [System.Serializable]
    public struct AdConfiguration {
        public int bitsValue;
        /// <summary>
        /// A shardsValue of zero makes the reward bits only, claimed in a single step.
        /// </summary>
        public int shardsValue;
        public string awardLabel;
    }

    public AdConfiguration[] adConfigs;

    public int resetAfterHours = 24;
}
