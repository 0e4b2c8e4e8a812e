/*
 * Keeps a slider, its number label and a PlayerPrefs float stored under the GameObject's name in
 * step, and passes changes to AudioManager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class VolumeSlider : MonoBehaviour
{
    [SerializeField]
    private bool musicVolume;
    [SerializeField]
    private bool sfxVolume;

    private Slider volumeSlider;
    private TextMeshProUGUI tmpText;
    private float volume;

    // Start is called before the first frame update
    void Start()
    {
        volumeSlider = gameObject.GetComponent<Slider>();
        // Falls back to 5 when nothing is saved; sliders with the same name would share one value.
        volume = PlayerPrefs.GetFloat(gameObject.name, 5);
        tmpText = volumeSlider.GetComponentInChildren<TextMeshProUGUI>();
        tmpText.text = ((int)volume).ToString();
        volumeSlider.value = volume;
    }

    public void VolumeChange(float value)
    {
        // Music wins if both flags are set; with neither set, the label and the save still update.
        if (musicVolume)
        {
            AudioManager.instance.AdjustMusicVol(value);
        }
        else if (sfxVolume)
        {
            AudioManager.instance.AdjustSFXVol(value);
        }
        // The label truncates, so 4.9 shows 4.
        tmpText.text = ((int)value).ToString();
        PlayerPrefs.SetFloat(gameObject.name, value);
        PlayerPrefs.Save();
    }
}
