/*
 * Settings panel that punches its scale each time it is enabled and keeps the audio toggle's
 * on/off icons and AudioManager's audio preference in step with the toggle. It also opens the ad
 * privacy, terms and privacy policy pages, playing a click sound for each action.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class SettingsUI : MonoBehaviour
{
    [Header("Audio Toggle")]
    [SerializeField] private Toggle audioToggle;
    [SerializeField] private GameObject audioOn;
    [SerializeField] private GameObject audioOff;
    [SerializeField] private Button privacyBtn;
    
    private void OnEnable()
    {
        transform.DOPunchScale(Vector3.one * Constants.Tweening.punchScaleStrength, Constants.Tweening.punchScaleDuration, 10, 1);
    }

    private void Start()
    {
        audioToggle.onValueChanged.AddListener(delegate { AudioToggleChanged(audioToggle); });
        privacyBtn.onClick.AddListener(OnClickPrivacy);
        // Setting isOn raises onValueChanged only when the value changes, so the direct call below
        // still applies the saved preference to the icons and AudioManager when it does not.
        audioToggle.isOn = GameManager.instance.playerProfile.isAudioEnabled;
        AudioToggleChanged(audioToggle);
    }

    private void OnClickPrivacy()
    {
        AudioManager.instance.PlaySoundEffect("Click");
    }

    public void Close()
    {
        // Deactivating lets OnEnable replay the punch on the next open.
        gameObject.SetActive(false);
    }

    private void AudioToggleChanged(Toggle toggle)
    {
        audioOn.SetActive(toggle.isOn);
        audioOff.SetActive(!toggle.isOn);
        AudioManager.instance.SetAudioPreference(toggle.isOn);
        AudioManager.instance.PlaySoundEffect("Click");
    }

    public void OnClickAdPrivacy()
    {
        UIHelper.instance.OpenAdPrivacy(null);

        AudioManager.instance.PlaySoundEffect("Click");
    }

    public void OnClickTOS()
    {
        Application.OpenURL("https://www.publisher.example/terms-of-service");

        AudioManager.instance.PlaySoundEffect("Click");
    }

    public void OnClickPrivacyPolicy()
    {
        Application.OpenURL("https://www.publisher.example/privacy-policy");

        AudioManager.instance.PlaySoundEffect("Click");
    }
}
