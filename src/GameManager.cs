/*
 * Keeps one persistent GameManager across scene loads and exposes the sibling manager components
 * on its GameObject through public fields. The first instance to wake becomes the static instance,
 * survives scene changes through DontDestroyOnLoad and caches each component with GetComponent.
 * Any later copy destroys its whole GameObject. Other code, such as the dynamic link handler,
 * reaches shared state like the player profile through GameManager.instance.
 */
using UnityEngine;

/// <summary>
/// Initializes game's manager objects
/// </summary>
public class GameManager : MonoBehaviour
{
    public enum GameType { UnlockTheLock, CloseTheCircuit, MemoryTracer };    
    /// <summary>
    /// Stays UnlockTheLock until some code assigns another mode.
    /// </summary>
    [HideInInspector] public GameType gameType = GameType.UnlockTheLock;
    public static GameManager instance;   //static reference of this class
    [HideInInspector] public PlayerProfile playerProfile;
    [HideInInspector] public SocialManager socialManager;
    [HideInInspector] public AdManager adManager;
    [HideInInspector] public IAPManager iapManager;
    [HideInInspector] public FirebaseManager firebaseManager;
    [HideInInspector] public bool isGameTutorial;
    [HideInInspector] public Tutorial tutorial;
    [HideInInspector] public AnalyticsManager analytics;
    [HideInInspector] public LocalPushNotifications notifications;
    [HideInInspector] public Helper helper;
    [HideInInspector] public string youtubeDataAPIResponse = null;

    public WeaponData[] weaponsData;

    private void Awake()
    {
        if (instance == null)   //creates a singleton insance of this class
        {
            instance = this;
            DontDestroyOnLoad(instance);
            // GetComponent looks only on this same GameObject, so a manager attached elsewhere
            // leaves its field null.
            playerProfile = GetComponent<PlayerProfile>();
            socialManager = GetComponent<SocialManager>();
            adManager = GetComponent<AdManager>();
            iapManager = GetComponent<IAPManager>();
            tutorial = GetComponent<Tutorial>();
            firebaseManager = GetComponent<FirebaseManager>();
            analytics = GetComponent<AnalyticsManager>();
            notifications = GetComponent<LocalPushNotifications>();
            helper = GetComponent<Helper>();

        }
        else
        {
            // Destroys the whole duplicate object along with its copies of the manager components,
            // so only the first set survives.
            Destroy(gameObject);
        }
    }
}
