using UnityEngine;

/// <summary>
/// A single instance kept across scenes plays the menu and game music and the game's sounds, at
/// the volumes the volume sliders save.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager instance;

    [SerializeField]
    private AudioSource musicSource;
    [SerializeField]
    private AudioSource sfxSource;
    [SerializeField]
    private AudioClip menuMusic;
    [SerializeField]
    private AudioClip gameMusic;
    [SerializeField]
    private AudioClip gameSounds;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }

        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// The volume sliders save under their object names, so the saved volumes are read with the
    /// same names and apply before any slider is shown. The default is 5, as the sliders have it.
    /// </summary>
    private void Start()
    {
        AdjustMusicVol(PlayerPrefs.GetFloat("Music Volume", 5));
        AdjustSFXVol(PlayerPrefs.GetFloat("Effects Volume", 5));
        PlayMusic(menuMusic);
    }

    /// <summary>
    /// The sliders run from 0 to 10, so 5 is half volume.
    /// </summary>
    public void AdjustMusicVol(float value)
    {
        musicSource.volume = value / 10f;
    }

    public void AdjustSFXVol(float value)
    {
        sfxSource.volume = value / 10f;
    }

    /// <summary>
    /// Called when a difficulty is chosen: the menu music stops for the level's loading.
    /// </summary>
    public void SilentTransition()
    {
        musicSource.Stop();
    }

    /// <summary>
    /// A level starting plays the game music and sounds; leaving it goes back to the menu music.
    /// </summary>
    public void StartEndGame(bool start)
    {
        if (start)
        {
            PlayMusic(gameMusic);
            sfxSource.clip = gameSounds;
            sfxSource.loop = true;
            sfxSource.Play();
        }
        else
        {
            sfxSource.Stop();
            PlayMusic(menuMusic);
        }
    }

    public void PauseGame(bool pause)
    {
        if (pause)
        {
            musicSource.Pause();
            sfxSource.Pause();
        }
        else
        {
            musicSource.UnPause();
            sfxSource.UnPause();
        }
    }

    private void PlayMusic(AudioClip clip)
    {
        musicSource.clip = clip;
        musicSource.loop = true;
        musicSource.Play();
    }
}
