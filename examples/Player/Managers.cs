/*
 * Builds the objects that every scene holds. The GameManager object carries the game's manager
 * components, with weapon and rank data loaded from JSON. The AudioManager has sound effects from
 * JSON and a looping music source. The UIHelper canvas holds the popups, video player, tutorial
 * overlay and currency icons. Build creates them in that order, and BuildUIHelper calls BuildVideo
 * and BuildTutorial while filling its popups. Most popup buttons call through UIHelper.instance
 * when clicked rather than binding to the instance built here.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using static Player.Build;

namespace Player
{
    /// <summary>
    /// The manager objects every scene holds: GameManager, AudioManager and the UIHelper canvas. The first
    /// copies survive scene loads; later copies destroy themselves in Awake.
    /// Buttons under UIHelper (all under "UIHelper/"): Notify/Ok, Confirm/{Yes,No}, AdPrivacy/{Yes,No,LearnMore},
    /// Video/Panel/{Close,LandscapeClose,Restart}, Rating/Panel/{RateNow,Later,Never}; tutorial copies of
    /// highlighted objects sit under Tutorial/Highlighted.
    /// </summary>
    public static class Managers
    {
        /// <summary>
        /// Each manager type is added once to one GameManager object.
        /// </summary>
        public static void Build()
        {
            GameObject gm = new GameObject("GameManager");
            // Unity runs Awake inside AddComponent on an active object, so weaponsData and ranks
            // are filled in only after Awake has run.
            gm.AddComponent<GameManager>().weaponsData = Data.Load<WeaponData[]>("weapons.json");
            gm.AddComponent<PlayerProfile>().ranks = Data.Load<RankData[]>("ranks.json");
            gm.AddComponent<SocialManager>();
            gm.AddComponent<AdManager>();
            gm.AddComponent<IAPManager>();
            gm.AddComponent<Tutorial>();
            gm.AddComponent<FirebaseManager>();
            gm.AddComponent<AnalyticsManager>();
            gm.AddComponent<LocalPushNotifications>();
            gm.AddComponent<Helper>();
            gm.AddComponent<AttributionManager>();

            GameObject audio = new GameObject("AudioManager");
            AudioManager audioManager = audio.AddComponent<AudioManager>();
            audioManager.soundEffects = Data.Load<AudioManager.SoundEffect[]>("sounds.json");
            audioManager.musicSource = audio.AddComponent<AudioSource>();
            // The music source plays a blank 120-second clip with looping on.
            audioManager.musicSource.clip = AudioClip.Blank("Music", 120f);
            audioManager.musicSource.loop = true;

            BuildUIHelper();
        }

        /// <summary>
        /// Builds the UIHelper canvas. Video and tutorial come from their own builders, and the
        /// rating, notify, confirm and ad-privacy popups, the currency icons, the input blocker and
        /// the loading panel are built inline.
        /// </summary>
        static void BuildUIHelper()
        {
            GameObject root = Obj("UIHelper");
            root.AddComponent<Canvas>();
            UIHelper ui = root.AddComponent<UIHelper>();
            Transform t = root.transform;

            ui.videoUI = BuildVideo(t);

            GameObject rating = Obj("Rating", t);
            ui.rating = rating.AddComponent<RatingUI>();
            GameObject ratingPanel = Panel(rating.transform, "Panel");
            Set(ui.rating, "panel", ratingPanel);
            Label(ratingPanel.transform, "Title", "ENJOYING THE GAME?");
            Label(ratingPanel.transform, "Message", "PLEASE RATE US ON THE STORE");
            // These lambdas resolve UIHelper.instance at click time, so clicks go to whichever
            // UIHelper is registered then.
            Btn(ratingPanel.transform, "RateNow", () => UIHelper.instance.rating.OnClickRateNow());
            Btn(ratingPanel.transform, "Later", () => UIHelper.instance.rating.OnClickRateLater());
            Btn(ratingPanel.transform, "Never", () => UIHelper.instance.rating.OnClickNever());

            ui.tutorialUI = BuildTutorial(t);

            // UnlocksAt is created with the false flag and given a CanvasGroup. UIHelper keeps
            // only its RectTransform.
            GameObject unlocksAt = Obj("UnlocksAt", t, false);
            unlocksAt.AddComponent<CanvasGroup>();
            Label(unlocksAt.transform, "Label");
            Set(ui, "unlocksAt", unlocksAt.GetComponent<RectTransform>());

            GameObject notify = Panel(t, "Notify");
            Set(ui, "notifyGroup", notify);
            Set(ui, "notifyTitle", Label(notify.transform, "Title"));
            Set(ui, "notifyText", Label(notify.transform, "Message"));
            Btn(notify.transform, "Ok", () => UIHelper.instance.CloseNotify());

            GameObject confirm = Panel(t, "Confirm");
            Set(ui, "confirmGroup", confirm);
            Set(ui, "confirmTitle", Label(confirm.transform, "Title"));
            Set(ui, "confirmMessage", Label(confirm.transform, "Message"));
            Btn(confirm.transform, "Yes", () => UIHelper.instance.OnClickConfirmYes());
            Btn(confirm.transform, "No", () => UIHelper.instance.OnClickConfirmNo());

            GameObject privacy = Panel(t, "AdPrivacy");
            Set(ui, "adPrivacyGroup", privacy);
            Label(privacy.transform, "Title", "PERSONALIZE YOUR AD EXPERIENCE");
            Label(privacy.transform, "Message", "MAY WE USE YOUR DATA TO SHOW YOU PERSONALIZED ADS?");
            Btn(privacy.transform, "Yes", () => UIHelper.instance.OnClickAdPrivacyYes());
            Btn(privacy.transform, "No", () => UIHelper.instance.OnClickAdPrivacyNo());
            Btn(privacy.transform, "LearnMore", () => UIHelper.instance.OnClickAdPrivacyLearnMore());

            Set(ui, "bitIcon", Blank("BitIcon"));
            Set(ui, "shardIcon", Blank("ShardIcon"));
            Set(ui, "bitPackIcon", Blank("BitPackIcon"));
            Set(ui, "shardPackIcon", Blank("ShardPackIcon"));
            Set(ui, "rewardIcon", Img(t, "RewardIcon", false));
            Transform icons = Obj("CurrencyIcons", t).transform;
            // Ten icons, Icon0 to Icon9, are made ahead of time under CurrencyIcons and handed
            // over as one array in index order.
            RectTransform[] currencyIcons = new RectTransform[10];
            for (int i = 0; i < currencyIcons.Length; i++)
            {
                currencyIcons[i] = Img(icons, "Icon" + i, false).rectTransform;
            }
            Set(ui, "currencyIcons", currencyIcons);

            // inputBlocker and loading are separate objects. The loading panel starts hidden like
            // every Panel.
            ui.inputBlocker = Img(t, "InputBlocker", false).gameObject;
            GameObject loading = Panel(t, "Loading");
            Img(loading.transform, "Icon");
            Set(ui, "loading", loading);
        }

        /// <summary>
        /// Builds the VideoUI with a VideoPlayer and a second player component, three frame
        /// sprites, one native clip per enum name, and a panel with a frame, a target RawImage,
        /// loading and three buttons.
        /// </summary>
        static VideoUI BuildVideo(Transform parent)
        {
            GameObject go = Obj("Video", parent);
            VideoUI video = go.AddComponent<VideoUI>();
            Set(video, "player", go.AddComponent<VideoPlayer>());
            Set(video, "youtubePlayer", go.AddComponent<YoutubePlayer>());
            Set(video, "wideFrame", Blank("WideFrame"));
            Set(video, "normalFrame", Blank("NormalFrame"));
            Set(video, "longFrame", Blank("LongFrame"));
            // Clips follow the order Enum.GetNames returns, which is by the enum's values. Each
            // one is a blank 5-second clip named after its enum member.
            string[] clips = System.Enum.GetNames(typeof(VideoUI.NativeClips));
            VideoClip[] nativeClips = new VideoClip[clips.Length];
            for (int i = 0; i < clips.Length; i++)
            {
                nativeClips[i] = VideoClip.Blank(clips[i], 5f);
            }
            Set(video, "nativeClips", nativeClips);

            GameObject panel = Panel(go.transform, "Panel");
            Transform p = panel.transform;
            Set(video, "mainPanel", panel);
            Set(video, "frame", Img(p, "Frame"));
            RectTransform container = Obj("Container", p).GetComponent<RectTransform>();
            Set(video, "container", container);
            Set(video, "target", Add<RawImage>(container, "Target"));
            GameObject loading = Obj("Loading", p, false);
            Img(loading.transform, "Icon");
            Set(video, "loading", loading);
            // Restart and LandscapeClose are created with the false flag; the portrait Close is
            // not. Both close buttons call the same Close.
            Set(video, "restartButton", Btn(p, "Restart", () => UIHelper.instance.videoUI.OnClickRestart(), false));
            Set(video, "potraitCloseButton", Btn(p, "Close", () => UIHelper.instance.videoUI.Close()));
            Set(video, "landscapeCloseButton", Btn(p, "LandscapeClose", () => UIHelper.instance.videoUI.Close(), false));
            return video;
        }

        /// <summary>
        /// Builds the tutorial overlay: two blockers, a Highlighted root for copies of highlighted
        /// objects, a message panel with a tap-to-continue label, and a hand image with its own
        /// label.
        /// </summary>
        static TutorialUI BuildTutorial(Transform parent)
        {
            GameObject go = Obj("Tutorial", parent);
            TutorialUI tutorial = go.AddComponent<TutorialUI>();
            Transform t = go.transform;
            Set(tutorial, "raycastBlocker", Img(t, "RaycastBlocker", false).gameObject);
            Set(tutorial, "transparentBlocker", Img(t, "TransparentBlocker", false).gameObject);
            Set(tutorial, "highlightedObjectsRoot", Obj("Highlighted", t));
            GameObject message = Panel(t, "MessagePanel");
            Set(tutorial, "messagePanel", message);
            Set(tutorial, "message", Label(message.transform, "Message"));
            Set(tutorial, "tapToContinueLabel", Label(message.transform, "TapToContinue", "TAP TO CONTINUE"));
            // hand is a public member set directly. Its label is a child of the hand, so it moves
            // with it.
            tutorial.hand = Img(t, "Hand", false).gameObject;
            Set(tutorial, "handLabel", Label(tutorial.hand.transform, "Label"));
            return tutorial;
        }

        /// <summary>An inactive popup with a CanvasGroup, as the scripts fade them in.</summary>
        public static GameObject Panel(Transform parent, string name, bool active = false)
        {
            // The active flag goes to Obj unchanged. Every call in these builders uses the
            // default.
            GameObject panel = Obj(name, parent, active);
            panel.AddComponent<CanvasGroup>();
            return panel;
        }
    }
}
