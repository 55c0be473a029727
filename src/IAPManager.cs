using System;
using UnityEngine;
using UnityEngine.Purchasing;

public class IAPManager : MonoBehaviour, IStoreListener
{
	/// <summary>
	/// Static so a second or reloaded IAPManager reuses the existing store connection; Start skips
	/// initialization once these are set.
	/// </summary>
	private static IStoreController m_StoreController;          // The Unity Purchasing system.
	private static IExtensionProvider m_StoreExtensionProvider; // The store-specific Purchasing subsystems.

	// Product identifiers for all products capable of being purchased
	public const string SHARD_PACK_01_ID = "shard_pack_01";
	public const string SHARD_PACK_02_ID = "shard_pack_02";
	public const string SHARD_PACK_03_ID = "shard_pack_03";
	public const string FEATURE_BUNDLE_ID = "feature_bundle";

	[HideInInspector]
	public string shardPack1Price;
	[HideInInspector]
	public string shardPack2Price;
	[HideInInspector]
	public string shardPack3Price;
	[HideInInspector]
	public string featureBundlePrice;

	/// <summary>
	/// One callback slot, replaced by every BuyProductID call that gets past the offline and
	/// in-progress checks.
	/// </summary>
	private Action purchaseSuccess;

	/// <summary>
	/// Blocks overlapping purchases. It is cleared in ProcessPurchase, in OnPurchaseFailed, and on
	/// every path where the purchase never starts.
	/// </summary>
	private bool purchaseInProgress;
	private bool canMakePaymentsOnIOS;

	private const string NETWORK_FAILURE_MESSAGE = "Network Failure. Please reconnect and try again.";
	private const string IOS_FAILURE_MESSAGE = "Please make sure your account is setup correctly to make purchases.";

    void Start()
    {
        // If we haven't set up the Unity Purchasing reference
		if (m_StoreController == null)
		{
			// Begin to configure our connection to Purchasing
			InitializePurchasing();
		}
    }

	/// <summary>
	/// Restore purchases previously made by this customer.
	/// </summary>
	public void RestorePurchases()
	{
		// If Purchasing has not yet been set up ...
		if (!IsInitialized())
		{
			Debug.Log("RestorePurchases FAIL. Not initialized.");
			return;
		}

		// Restoring is only attempted on Apple platforms; everywhere else it just logs.
		if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer) 
		{
			Debug.Log("RestorePurchases started ...");

			IAppleExtensions extensions = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

			extensions.RestoreTransactions((result) => 
			{
				Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");
        	});

		}
		else
		{
			Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
		}
	}

	/// <summary>
	/// Called only from OnInitialized, and every ID read here was registered in
	/// InitializePurchasing.
	/// </summary>
	private void SetPrices()
	{
		shardPack1Price = m_StoreController.products.WithID(SHARD_PACK_01_ID).metadata.localizedPriceString;
		shardPack2Price = m_StoreController.products.WithID(SHARD_PACK_02_ID).metadata.localizedPriceString;
		shardPack3Price = m_StoreController.products.WithID(SHARD_PACK_03_ID).metadata.localizedPriceString;
		featureBundlePrice = m_StoreController.products.WithID(FEATURE_BUNDLE_ID).metadata.localizedPriceString;
	}

    public void InitializePurchasing()
    {
        // If we have already connected to Purchasing ...
        if (IsInitialized())
        {
            return;
        }

		// Create a builder, first passing in a suite of Unity provided stores.
		var builder = ConfigurationBuilder.Instance (StandardPurchasingModule.Instance ());

		// Add a product to sell / restore by way of its identifier.
		builder.AddProduct(SHARD_PACK_01_ID, ProductType.Consumable);
		builder.AddProduct(SHARD_PACK_02_ID, ProductType.Consumable);
		builder.AddProduct(SHARD_PACK_03_ID, ProductType.Consumable);
		builder.AddProduct(FEATURE_BUNDLE_ID, ProductType.Consumable);

		// Kick off the remainder of the set-up with an asynchrounous call, passing the configuration 
		// and this class' instance. Expect a response either in OnInitialized or OnInitializeFailed.
		UnityPurchasing.Initialize(this, builder);
    }

    private bool IsInitialized()
    {
        // Only say we are initialized if both the Purchasing references are set.
        return m_StoreController != null && m_StoreExtensionProvider != null;
    }

	private void PurchaseFailureUI(string msg)
	{
		// Hides the loading overlay, so a failed purchase does not leave the UI blocked.
		UIHelper.instance.Notify(msg.ToUpper(), "Purchase Failure".ToUpper(), null);
		UIHelper.instance.DisableLoading();
	}

    public void BuyProductID(string productId, Action _successCallback = null)
    {
		// The offline and busy checks come before the callback is replaced, so a rejected call
		// leaves a pending purchase's callback in place.
		if (Application.internetReachability == NetworkReachability.NotReachable) 
		{
			PurchaseFailureUI(NETWORK_FAILURE_MESSAGE);
			return;
		}

		if (purchaseInProgress)
		{
			PurchaseFailureUI("Another purchase is already in progress");
			return;
		}

		// Stored before the purchase starts, because the result arrives asynchronously in
		// ProcessPurchase.
		purchaseSuccess = _successCallback;

		purchaseInProgress = true;

        // If Purchasing has been initialized ...
        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);

            // If the look up found a product for this device's store and that product is ready to be sold ... 
            if (product != null && product.availableToPurchase)
            {   
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'", product.definition.id));
                
				m_StoreController.InitiatePurchase(product);
            }
            else
            {
                Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");

				// Reset here, because no store callback will follow to clear the flag.
				purchaseInProgress = false;
				PurchaseFailureUI("Product not available");
            }
        }
        else
        {
            Debug.Log("BuyProductID FAIL. Not initialized.");
			purchaseInProgress = false;
			PurchaseFailureUI("Check back Later");
        }
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("OnInitialized: PASS");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

		SetPrices();
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("OnInitializeFailed InitializationFailureReason:" + error);
    }

    /// <summary>
    /// The stored callback runs for whichever purchase is delivered; the product in args is not
    /// checked. Returning Complete tells the store the purchase is finished.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
		purchaseInProgress = false;

		// The callback is null when the caller passed none.
		if (purchaseSuccess != null)
		{
			purchaseSuccess();
		}

        return PurchaseProcessingResult.Complete;
    }
		

    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
		purchaseInProgress = false;

        PurchaseFailureUI(failureReason.ToString());

        Debug.Log(string.Format("OnPurchaseFailed: FAIL. Product: '{0}', PurchaseFailureReason: {1}",
            product.definition.storeSpecificId, failureReason));
    }
}
