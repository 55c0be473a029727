/*
 * Builds and runs the weapon list. Start takes the weapon data from GameManager, and SetWeapons
 * creates one entry per weapon, setting its texts, status icon, unlock label and Select or Buy
 * button from the player's rank, purchase flags and selected index. Each entry switches between a
 * collapsed "Normal" view and an "ExpandedPopup" view, with at most one expanded at a time, and
 * the custom layout is recalculated after every change. Selecting or buying updates playerProfile,
 * saves it to PlayerPrefs and patches the affected entries in place instead of rebuilding the
 * list. Buying also charges bits, refreshes the main menu's currency text and shows the purchase
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class MetaGameUI : MonoBehaviour
{
    /// <summary>
    /// Taken from GameManager in Start; its indices match entries, isWeaponBought and
    /// selectedWeaponIndex.
    /// </summary>
    private WeaponData[] weaponsData;
    [SerializeField] private GameObject weaponEntryPrefab;
    public Transform content;
    public ScrollRect scrollRect;
    [SerializeField] private Sprite selectedIcon;
    [SerializeField] private Sprite unselectedIcon;
    [SerializeField] private Sprite lockedIcon;

    [HideInInspector]
    public GameObject[] entries;

    [SerializeField] private MainMenuUI mainUI;
    [SerializeField] private GameObject weaponPurchasedPopup;
    [SerializeField] private Transform starburst;

    [SerializeField] private CustomVerticalLayoutGroup customLayout;

    private Image weaponIcon;

    /// <summary>
    /// Index of the entry whose ExpandedPopup is showing, or -1 when none is.
    /// </summary>
    private int currentExpandedGroupIndex;

    private void OnEnable()
    {
        // Runs each time the panel is enabled, for example when MainMenuUI switches to the meta
        // tab.
        transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration);
    }

    private void Start()
    {
        weaponIcon = weaponPurchasedPopup.transform.Find("Info/Icon").GetComponent<Image>();
        weaponIcon.transform.DOScale(Vector3.one * 1.5f, 1).SetLoops(-1, LoopType.Yoyo);

        // The incremental loop adds another 360 degrees each cycle, and the linear ease keeps the
        // spin at a constant speed with no pause between turns.
        starburst.DORotate(Vector3.forward * 360, 1.5f).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear);

        weaponsData = GameManager.instance.weaponsData;
        SetWeapons();
    }

    private void SetWeapons()
    {
        // Removes any children already under content so the list holds only the entries created
        // below.
        foreach (Transform child in content)
        {
            Destroy(child.gameObject);
        }

        entries = new GameObject[weaponsData.Length];
        for(int i = 0; i < weaponsData.Length; i++)
        {
            GameObject newEntry = Instantiate(weaponEntryPrefab, content);
            newEntry.transform.Find("WeaponTitle").GetComponent<Text>().text = weaponsData[i].title.ToUpper();
            newEntry.transform.Find("Rarity").GetComponent<Text>().text = weaponsData[i].rarity.ToUpper();

            newEntry.transform.Find("ComingSoon").gameObject.SetActive(weaponsData[i].isComingSoon);

            newEntry.transform.Find("WeaponIcon").GetComponent<Image>().sprite = weaponsData[i].icon;
            newEntry.transform.Find("WeaponIcon").gameObject.SetActive(!weaponsData[i].isComingSoon);

            newEntry.transform.Find("ExpandedPopup/Description").GetComponent<Text>().text = weaponsData[i].description.ToUpper();

            // The locked icon takes priority: a weapon above the player's rank or marked coming
            // soon shows it even if it is the selected index.
            if(weaponsData[i].unlocksAtRank > GameManager.instance.playerProfile.GetRank().rank || weaponsData[i].isComingSoon)
            {
                newEntry.transform.Find("StatusIcon").GetComponent<Image>().sprite = lockedIcon;
            }
            else if(i == GameManager.instance.playerProfile.selectedWeaponIndex)
            {
                newEntry.transform.Find("StatusIcon").GetComponent<Image>().sprite = selectedIcon;
            }
            else
            {
                newEntry.transform.Find("StatusIcon").GetComponent<Image>().sprite = unselectedIcon;
            }

            // A per-iteration copy, because the lambdas would otherwise all share the loop
            // variable and see its final value, weaponsData.Length.
            int index = i;
            newEntry.transform.Find("Normal").GetComponent<Button>().onClick.AddListener(() => OnClickExpand(index));
            newEntry.transform.Find("ExpandedPopup").GetComponent<Button>().onClick.AddListener(() => OnClickClose(index));
            newEntry.transform.Find("ExpandedPopup/Select").GetComponent<Button>().onClick.AddListener(() => OnClickSelect(index));
            newEntry.transform.Find("ExpandedPopup/Buy").GetComponent<Button>().onClick.AddListener(() => OnClickBuy(index));

            newEntry.transform.Find("ExpandedPopup/Buy/Value").GetComponent<Text>().text = weaponsData[i].cost.ToString("N0");

            // Coming-soon weapons get no rank label even when their rank is above the player's.
            if(weaponsData[i].unlocksAtRank > GameManager.instance.playerProfile.GetRank().rank && !weaponsData[i].isComingSoon)
            {
                newEntry.transform.Find("UnlocksAt").gameObject.SetActive(true);
                newEntry.transform.Find("UnlocksAt/Label").GetComponent<Text>().text = "Unlocks at Rank " + weaponsData[i].unlocksAtRank;
            }
            else
            {
                newEntry.transform.Find("UnlocksAt").gameObject.SetActive(false);
            }

            // In order of priority, a weapon that is selected, coming soon or above rank hides
            // both buttons, a bought one offers Select, and any other offers Buy.
            if(i == GameManager.instance.playerProfile.selectedWeaponIndex || weaponsData[i].isComingSoon || weaponsData[i].unlocksAtRank > GameManager.instance.playerProfile.GetRank().rank)
            {
                newEntry.transform.Find("ExpandedPopup/Select").gameObject.SetActive(false);
                newEntry.transform.Find("ExpandedPopup/Buy").gameObject.SetActive(false);
            }
            else if(GameManager.instance.playerProfile.isWeaponBought[i])
            {
                newEntry.transform.Find("ExpandedPopup/Select").gameObject.SetActive(true);
                newEntry.transform.Find("ExpandedPopup/Buy").gameObject.SetActive(false);
            }
            else
            {
                newEntry.transform.Find("ExpandedPopup/Select").gameObject.SetActive(false);
                newEntry.transform.Find("ExpandedPopup/Buy").gameObject.SetActive(true);
            }

            newEntry.transform.Find("ExpandedPopup").gameObject.SetActive(false);
            newEntry.transform.Find("Normal").gameObject.SetActive(true);

            entries[i] = newEntry;
        }

        // No entry is expanded after a rebuild; the layout is recalculated once, after every entry
        // exists.
        currentExpandedGroupIndex = -1;
        customLayout.UpdateLayout();
    }

    private void OnClickExpand(int _index)
    {
        AudioManager.instance.PlaySoundEffect("Click");
        ClickExpand(_index);
    }

    /// <summary>
    /// Closes any entry that is already open first, so at most one stays expanded.
    /// </summary>
    public void ClickExpand(int _index)
    {
        if(currentExpandedGroupIndex > -1)
        {
            ClosePanel(currentExpandedGroupIndex);
        }

        currentExpandedGroupIndex = _index;

        entries[_index].transform.Find("Normal").gameObject.SetActive(false);
        entries[_index].transform.Find("ExpandedPopup").gameObject.SetActive(true);

        // Killing the old pulse and resetting the scale stops loops from stacking across repeated
        // expands.
        entries[_index].transform.Find("ExpandedPopup/Buy/Text").DOKill();
        entries[_index].transform.Find("ExpandedPopup/Buy/Text").localScale = Vector3.one;
        // The Buy text pulses only when affordable: a cost of 500 pulses with 600 bits and stays
        // still with 400.
        if(weaponsData[_index].cost <= GameManager.instance.playerProfile.bits)
        {
            entries[_index].transform.Find("ExpandedPopup/Buy/Text").DOScale(Vector3.one * 1.3f, 0.3f).SetLoops(-1, LoopType.Yoyo);
        }
        customLayout.UpdateLayout();
    }

    private void OnClickClose(int _index)
    {
        AudioManager.instance.PlaySoundEffect("Click");
        ClosePanel(_index);
    }

    private void ClosePanel(int _index)
    {
        // Clears the expanded index whichever entry is closed; ClickExpand sets it again after
        // closing the old one.
        currentExpandedGroupIndex = -1;
        entries[_index].transform.Find("Normal").gameObject.SetActive(true);
        entries[_index].transform.Find("ExpandedPopup").gameObject.SetActive(false);
        customLayout.UpdateLayout();
    }

    private void OnClickSelect(int _index)
    {
        // Clicks on weapons that are not bought are ignored without any sound.
        if(GameManager.instance.playerProfile.isWeaponBought[_index])
        {
            AudioManager.instance.PlaySoundEffect("Click");
            // A negative selectedWeaponIndex means no weapon is selected, so there is no earlier
            // entry to reset.
            if(GameManager.instance.playerProfile.selectedWeaponIndex >= 0)
            {
                entries[GameManager.instance.playerProfile.selectedWeaponIndex].transform.Find("StatusIcon").GetComponent<Image>().sprite = unselectedIcon;
                entries[GameManager.instance.playerProfile.selectedWeaponIndex].transform.Find("ExpandedPopup/Select").gameObject.SetActive(true);
            }
            
            GameManager.instance.playerProfile.selectedWeaponIndex = _index;
            // Saved under "selectedWeaponIndex" so the choice persists between sessions.
            PlayerPrefs.SetInt("selectedWeaponIndex", _index);

            entries[_index].transform.Find("StatusIcon").GetComponent<Image>().sprite = selectedIcon;
            entries[_index].transform.Find("ExpandedPopup/Select").gameObject.SetActive(false);
        }
    }

    public void OpenWeaponPurchased(int _index)
    {
        // Reports the weapon title to analytics as a purchase before showing the popup.
        GameManager.instance.analytics.WeaponPurchased(weaponsData[_index].title);
        weaponPurchasedPopup.SetActive(true);
        weaponPurchasedPopup.transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration);
        weaponPurchasedPopup.transform.Find("Info/Icon").GetComponent<Image>().sprite = weaponsData[_index].icon;
        weaponPurchasedPopup.transform.Find("Info/Title").GetComponent<Text>().text = weaponsData[_index].title.ToUpper();
    }

    public void CloseWeaponPurchased()
    {
        AudioManager.instance.PlaySoundEffect("Click");
        weaponPurchasedPopup.SetActive(false);
    }

    public void OnClickBuy(int _index)
    {
        // Buying a weapon the player already owns does nothing; too few bits shows a notice and
        // charges nothing.
        if(!GameManager.instance.playerProfile.isWeaponBought[_index])
        {
            if(weaponsData[_index].cost > GameManager.instance.playerProfile.bits)
            {
                UIHelper.instance.Notify("NOT ENOUGH BITS", "GET MORE");
            }
            else
            {
                // With 800 bits and a cost of 500, the player is charged and the main menu then
                // shows the remaining balance.
                GameManager.instance.playerProfile.ConsumeBits(weaponsData[_index].cost);

                mainUI.UpdateCurrency(true);

                OpenWeaponPurchased(_index);
                AudioManager.instance.PlaySoundEffect("Purchase");

                // Marks only the bought index in the array, then the whole array is saved through
                // PlayerPrefsX.
                for(int i = 0; i < GameManager.instance.playerProfile.isWeaponBought.Length; i++)
                {
                    if(i == _index)
                    {
                        GameManager.instance.playerProfile.isWeaponBought[i] = true;
                    }
                }

                PlayerPrefsX.SetBoolArray("isWeaponBought", GameManager.instance.playerProfile.isWeaponBought);

                // A purchase also selects the new weapon, following the same steps as
                // OnClickSelect; hiding Buy leaves the new entry with neither button, as selected
                // entries have.
                if(GameManager.instance.playerProfile.selectedWeaponIndex >= 0)
                {
                    entries[GameManager.instance.playerProfile.selectedWeaponIndex].transform.Find("StatusIcon").GetComponent<Image>().sprite = unselectedIcon;
                    entries[GameManager.instance.playerProfile.selectedWeaponIndex].transform.Find("ExpandedPopup/Select").gameObject.SetActive(true);
                }
                    
                GameManager.instance.playerProfile.selectedWeaponIndex = _index;
                PlayerPrefs.SetInt("selectedWeaponIndex", _index);

                entries[_index].transform.Find("StatusIcon").GetComponent<Image>().sprite = selectedIcon;
                entries[_index].transform.Find("ExpandedPopup/Buy").gameObject.SetActive(false);
            }
        }
    }
}
