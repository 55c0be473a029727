/*
 * Shop panel for two currencies. Shard packs and a feature bundle are bought through iapManager,
 * while bit packs convert shards into bits locally after a confirm dialog. Each grant starts
 * UIHelper's CurrencyAnimation from the profile's current amount to that amount plus the pack,
 * then credits the profile and logs the sale to analytics. Enabling the panel punches its scale,
 * fills prices from iapManager, logs a store visit and starts a carousel that slides between two
 * pages every seven seconds. Update swaps the two page dots as the carousel crosses its midpoint.
 */
using System.Collections;
using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;

public class ShopUI : MonoBehaviour
{
    [SerializeField] private MainMenuUI mainMenuUI;
    [SerializeField] private ScrollRect carouselScrollRect;
    [Header("Icons")]
    [SerializeField] private RectTransform shardPack1Icon;
    [SerializeField] private RectTransform shardPack2Icon;
    [SerializeField] private RectTransform shardPack3Icon;
    [SerializeField] private RectTransform bitPack1Icon;
    [SerializeField] private RectTransform bitPack2Icon;
    [SerializeField] private RectTransform bitPack3Icon;
    [Header("Prices")]
    [SerializeField] private Text shardPack1Price;
    [SerializeField] private Text shardPack2Price;
    [SerializeField] private Text shardPack3Price;
    [SerializeField] private Text featureBundlePrice;
    [Header("Dots")]
    [SerializeField] private Sprite activeSprite;
    [SerializeField] private Sprite inactiveSprite;
    [SerializeField] private Image featureDot;
    [SerializeField] private Image merchDot;
    /// <summary>
    /// True while featureDot shows the active sprite; Update uses it so the dots change once per
    /// crossing instead of every frame.
    /// </summary>
    private bool dotToggle;
    /// <summary>
    /// Set by the feature bundle grant so the carousel does not slide while its animations play.
    /// </summary>
    private bool isCarouselFrozen;

    private void OnEnable()
    {
        transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration, 10, 1);
        SetCurrencyValues();
        GameManager.instance.analytics.LogStoreVisit();
        // A new carousel loop starts on every enable; Unity stops the previous one when the
        // GameObject is deactivated.
        StartCoroutine(CarouselCoroutine());
    }

    public void Close()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Prices are copied from iapManager's strings on each enable, so a price that changes later
    /// shows only on the next open.
    /// </summary>
    private void SetCurrencyValues()
    {
        shardPack1Price.text = GameManager.instance.iapManager.shardPack1Price;
        shardPack2Price.text = GameManager.instance.iapManager.shardPack2Price;
        shardPack3Price.text = GameManager.instance.iapManager.shardPack3Price;
        featureBundlePrice.text = GameManager.instance.iapManager.featureBundlePrice;
    }

    public void BitPack1()
    {
        int bitsInPack = 200;
        int costInShards = 6;
        // Checked before the dialog opens. Here 6 crystals buy 200 bits; BitPack2 trades 80 for
        // 3000 and BitPack3 trades 400 for 9000.
        if (GameManager.instance.playerProfile.shards < costInShards)
        {
            UIHelper.instance.Notify("NOT ENOUGH " + ColorManager.ApplyColor("CRYSTALS", ColorManager.blue) + "!", "NOT ENOUGH", null);
            return;
        }

        UIHelper.instance.Confirm("CONVERT " + costInShards + " CRYSTALS INTO " + bitsInPack + " BITS?", "GET BITS", delegate {
            AudioManager.instance.PlaySoundEffect("Purchase");
            // Shards are taken first and the display refreshed. The animation then reads bits
            // before AddBits runs, so with 500 bits it counts from 500 to 700.
            GameManager.instance.playerProfile.ConsumeShards(costInShards);
            mainMenuUI.UpdateCurrency(true);
            UIHelper.instance.CurrencyAnimation(bitPack1Icon.transform.position, mainMenuUI.bitIconRect.transform.position, UIHelper.CurrencyType.bits, GameManager.instance.playerProfile.bits, GameManager.instance.playerProfile.bits + bitsInPack, mainMenuUI.bits, 0);
            GameManager.instance.playerProfile.AddBits(bitsInPack);
            GameManager.instance.analytics.LogSale("bit_pack_1_purchased");
        }, null, false);
    }

    public void BitPack2()
    {
        int bitsInPack = 3000;
        int costInShards = 80;
        if (GameManager.instance.playerProfile.shards < costInShards)
        {
            UIHelper.instance.Notify("NOT ENOUGH " + ColorManager.ApplyColor("CRYSTALS", ColorManager.blue) + "!", "NOT ENOUGH", null);
            return;
        }

        UIHelper.instance.Confirm("CONVERT " + costInShards + " CRYSTALS INTO " + bitsInPack + " BITS?", "GET BITS", delegate {
            AudioManager.instance.PlaySoundEffect("Purchase");
            GameManager.instance.playerProfile.ConsumeShards(costInShards);
            mainMenuUI.UpdateCurrency(true);
            UIHelper.instance.CurrencyAnimation(bitPack2Icon.transform.position, mainMenuUI.bitIconRect.transform.position, UIHelper.CurrencyType.bits, GameManager.instance.playerProfile.bits, GameManager.instance.playerProfile.bits + bitsInPack, mainMenuUI.bits, 0);
            GameManager.instance.playerProfile.AddBits(bitsInPack);
            GameManager.instance.analytics.LogSale("bit_pack_2_purchased");
        }, null, false);
    }

    public void BitPack3()
    {
        int bitsInPack = 9000;
        int costInShards = 400;
        if (GameManager.instance.playerProfile.shards < costInShards)
        {
            UIHelper.instance.Notify("NOT ENOUGH " + ColorManager.ApplyColor("CRYSTALS", ColorManager.blue) + "!", "NOT ENOUGH", null);
            return;
        }

        UIHelper.instance.Confirm("CONVERT " + costInShards + " CRYSTALS INTO " + bitsInPack + " BITS?", "GET BITS", delegate {
            AudioManager.instance.PlaySoundEffect("Purchase");
            GameManager.instance.playerProfile.ConsumeShards(costInShards);
            mainMenuUI.UpdateCurrency(true);
            UIHelper.instance.CurrencyAnimation(bitPack3Icon.transform.position, mainMenuUI.bitIconRect.transform.position, UIHelper.CurrencyType.bits, GameManager.instance.playerProfile.bits, GameManager.instance.playerProfile.bits + bitsInPack, mainMenuUI.bits, 0);
            GameManager.instance.playerProfile.AddBits(bitsInPack);
            GameManager.instance.analytics.LogSale("bit_pack_3_purchased");
        }, null, false);
    }

    public void ShardPack1()
    {
        int shardsInPack = 10;
        // The loading overlay stays up until the callback given to BuyProductID turns it off.
        UIHelper.instance.EnableLoading();
        GameManager.instance.iapManager.BuyProductID("shard_pack_01", delegate {
            // CurrencyAnimation runs before AddShards so its start value is the pre-purchase
            // count; for example, 40 shards animate to 50 for this 10-shard pack.
            UIHelper.instance.CurrencyAnimation(shardPack1Icon.transform.position, mainMenuUI.shardIconRect.transform.position, UIHelper.CurrencyType.shards, GameManager.instance.playerProfile.shards, GameManager.instance.playerProfile.shards + shardsInPack, mainMenuUI.shards, 0);
            AddShards(shardsInPack);
            GameManager.instance.analytics.LogSale("shard_pack_1_purchased");
            UIHelper.instance.DisableLoading();
        });
    }

    public void ShardPack2()
    {
        int shardsInPack = 70;
        UIHelper.instance.EnableLoading();
        GameManager.instance.iapManager.BuyProductID("shard_pack_02", delegate {
            UIHelper.instance.CurrencyAnimation(shardPack2Icon.transform.position, mainMenuUI.shardIconRect.transform.position, UIHelper.CurrencyType.shards, GameManager.instance.playerProfile.shards, GameManager.instance.playerProfile.shards + shardsInPack, mainMenuUI.shards, 0);
            AddShards(shardsInPack);
            GameManager.instance.analytics.LogSale("shard_pack_2_purchased");
            UIHelper.instance.DisableLoading();
        });
    }

    public void ShardPack3()
    {
        int shardsInPack = 200;
        UIHelper.instance.EnableLoading();
        GameManager.instance.iapManager.BuyProductID("shard_pack_03", delegate {
            UIHelper.instance.CurrencyAnimation(shardPack3Icon.transform.position, mainMenuUI.shardIconRect.transform.position, UIHelper.CurrencyType.shards, GameManager.instance.playerProfile.shards, GameManager.instance.playerProfile.shards + shardsInPack, mainMenuUI.shards, 0);
            AddShards(shardsInPack);
            GameManager.instance.analytics.LogSale("shard_pack_3_purchased");
            UIHelper.instance.DisableLoading();
        });
    }

    public void OnClickFeatureBundle()
    {
        int shardsInPack = 300;
        int bitsInPack = 1000;
        UIHelper.instance.EnableLoading();
        GameManager.instance.iapManager.BuyProductID("feature_bundle", delegate {
            // The grant runs as a coroutine so the bits animation can wait for the shards
            // animation, while the loading overlay is turned off right away.
            StartCoroutine(FeatureBundlePurchaseCoroutine(shardsInPack, bitsInPack));
            GameManager.instance.analytics.LogSale("feature_bundle_purchased");
            UIHelper.instance.DisableLoading();
        });
    }

    /// <summary>
    /// Plays the shards animation from the carousel and credits the shards, then waits while
    /// UIHelper's inputBlocker is active in the hierarchy. It does the same for bits and waits
    /// again before letting the carousel move.
    /// </summary>
    private IEnumerator FeatureBundlePurchaseCoroutine(int shardsInPack, int bitsInPack)
    {
        isCarouselFrozen = true;
        UIHelper.instance.CurrencyAnimation(carouselScrollRect.transform.position, mainMenuUI.shardIconRect.transform.position, UIHelper.CurrencyType.shards, GameManager.instance.playerProfile.shards, GameManager.instance.playerProfile.shards + shardsInPack, mainMenuUI.shards, 0);
        AddShards(shardsInPack);
        yield return new WaitWhile(delegate { return UIHelper.instance.inputBlocker.activeInHierarchy; });
        UIHelper.instance.CurrencyAnimation(carouselScrollRect.transform.position, mainMenuUI.bitIconRect.transform.position, UIHelper.CurrencyType.bits, GameManager.instance.playerProfile.bits, GameManager.instance.playerProfile.bits + bitsInPack, mainMenuUI.bits, 0);
        GameManager.instance.playerProfile.AddBits(bitsInPack);
        yield return new WaitWhile(delegate { return UIHelper.instance.inputBlocker.activeInHierarchy; });
        isCarouselFrozen = false;
    }

    public void OnClickMerch()
    {
        AudioManager.instance.PlaySoundEffect("Click");
        Application.OpenURL("https://shop.publisher.example/collections/creator-merch");
        GameManager.instance.analytics.LogMerchStoreVisit();
    }

    private void AddShards(int value)
    {
        // Credits the profile, plays the purchase sound and refreshes the main menu's currency
        // display; callers start their animation before calling this.
        GameManager.instance.playerProfile.AddShards(value);
        AudioManager.instance.PlaySoundEffect("Purchase");
        mainMenuUI.UpdateCurrency(true);
    }

    /// <summary>
    /// toggle starts true, so the first slide goes to position 1, the next one back to 0 seven
    /// seconds later, and so on; each slide tweens for half a second.
    /// </summary>
    private IEnumerator CarouselCoroutine()
    {
        bool toggle = true;
        while (true)
        {
            // Holds here while a feature bundle grant is animating, so the next slide starts once
            // it finishes.
            yield return new WaitWhile(delegate { return isCarouselFrozen; });
            if (toggle)
            {
                carouselScrollRect.DOHorizontalNormalizedPos(1f, 0.5f);
            }
            else
            {
                carouselScrollRect.DOHorizontalNormalizedPos(0f, 0.5f);
            }
            toggle = !toggle;
            yield return new WaitForSeconds(7);
        }
    }

    private void Update()
    {
        // Above 0.5 the merch dot lights and below 0.5 the feature dot lights; at exactly 0.5
        // neither branch runs. Because dotToggle starts false, the first frame at position 0 sets
        // the feature dot active.
        if (carouselScrollRect.normalizedPosition.x > 0.5f && dotToggle)
        {
            featureDot.sprite = inactiveSprite;
            merchDot.sprite = activeSprite;
            dotToggle = false;
        }
        else if (carouselScrollRect.normalizedPosition.x < 0.5f && !dotToggle)
        {
            featureDot.sprite = activeSprite;
            merchDot.sprite = inactiveSprite;
            dotToggle = true;
        }
    }
}
