using UnityEngine;
using Welsano.Helpers;

namespace Welsano.Audio
{
    /// <summary>
    /// Plays the menu and gameplay music, the click and tap sounds and the sounds downloaded
    /// through AssetCache. The music and sound-effect switches are kept in PlayerPrefs (on by
    /// default). Clips come from Resources/Sounds; a missing clip plays nothing.
    /// </summary>
    public class AudioManager : MonoBehaviour
    {
        private static AudioManager _instance;

        const string MUSIC_PREFS_KEY = "_settings_music";
        const string SFX_PREFS_KEY = "_settings_sfx";

        const string BACKGROUND_MUSIC_CLIP = "Sounds/background_music";
        const string GAMEPLAY_MUSIC_CLIP = "Sounds/gameplay_music";
        const string BUTTON_CLICKED_CLIP = "Sounds/button_clicked";
        const string TAP_CLIP = "Sounds/tap";

        private AudioSource musicSource;
        private AudioSource sfxSource;
        /// <summary>
        /// Plays the sound of a gameplay step, so it can be stopped on its own.
        /// </summary>
        private AudioSource extraSource;

        private AudioClip backgroundMusic;
        private AudioClip gamePlayMusic;
        private AudioClip buttonClickedSound;
        private AudioClip tapSound;

        /// <summary>
        /// The track the game wants now (null for silence); it starts when music is switched on.
        /// </summary>
        private AudioClip currentMusic;

        private AudioManager() { }

        /// <summary>
        /// Get the Singleton Instance of the AudioManager
        /// </summary>
        public static AudioManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    GameObject go = new GameObject("_AudioManager");
                    _instance = go.AddComponent<AudioManager>();
                }
                return _instance;
            }
        }

        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
            else if (_instance != this)
            {
                Destroy(gameObject);
                return;
            }

            DontDestroyOnLoad(gameObject);

            musicSource = gameObject.AddComponent<AudioSource>();
            musicSource.loop = true;
            sfxSource = gameObject.AddComponent<AudioSource>();
            sfxSource.loop = false;
            extraSource = gameObject.AddComponent<AudioSource>();
            extraSource.loop = false;

            backgroundMusic = Resources.Load<AudioClip>(BACKGROUND_MUSIC_CLIP);
            gamePlayMusic = Resources.Load<AudioClip>(GAMEPLAY_MUSIC_CLIP);
            buttonClickedSound = Resources.Load<AudioClip>(BUTTON_CLICKED_CLIP);
            tapSound = Resources.Load<AudioClip>(TAP_CLIP);
        }

        #region Settings
        public bool IsMusicEnabled()
        {
            return PlayerPrefs.GetInt(MUSIC_PREFS_KEY, 1) == 1;
        }

        public bool IsSfxEnabled()
        {
            return PlayerPrefs.GetInt(SFX_PREFS_KEY, 1) == 1;
        }

        /// <summary>
        /// Switches music off (stopping it) or on (resuming the current track).
        /// </summary>
        public void ToggleMusicSettings()
        {
            bool enabled = !IsMusicEnabled();
            PlayerPrefs.SetInt(MUSIC_PREFS_KEY, enabled ? 1 : 0);
            PlayerPrefs.Save();

            if (enabled)
            {
                PlayCurrentMusic();
            }
            else
            {
                musicSource.Stop();
            }
        }

        /// <summary>
        /// Switches sound effects off (stopping any that play) or on.
        /// </summary>
        public void ToggleSfxSettings()
        {
            bool enabled = !IsSfxEnabled();
            PlayerPrefs.SetInt(SFX_PREFS_KEY, enabled ? 1 : 0);
            PlayerPrefs.Save();

            if (!enabled)
            {
                sfxSource.Stop();
                extraSource.Stop();
            }
        }
        #endregion

        #region Music
        /// <summary>
        /// true makes the menu music the current track, false stops the music.
        /// </summary>
        public void PlayBackgroundMusic(bool play)
        {
            SetMusic(play ? backgroundMusic : null);
        }

        /// <summary>
        /// true makes the gameplay music the current track, false stops the music.
        /// </summary>
        public void PlayGamePlayMusic(bool play)
        {
            SetMusic(play ? gamePlayMusic : null);
        }

        void SetMusic(AudioClip clip)
        {
            currentMusic = clip;

            if (clip == null)
            {
                musicSource.Stop();
                return;
            }

            if (IsMusicEnabled())
            {
                PlayCurrentMusic();
            }
        }

        void PlayCurrentMusic()
        {
            if (currentMusic == null)
            {
                return;
            }

            // The track keeps playing when it is already the one on.
            if (musicSource.clip == currentMusic && musicSource.isPlaying)
            {
                return;
            }

            musicSource.clip = currentMusic;
            musicSource.Play();
        }
        #endregion

        #region Sound effects
        /// <summary>
        /// Plays clip, or the standard click sound when clip is null.
        /// </summary>
        public void PlayButtonClickedSound(AudioClip clip = null)
        {
            PlaySfx(clip != null ? clip : buttonClickedSound);
        }

        public void PlayTapSound()
        {
            PlaySfx(tapSound);
        }

        void PlaySfx(AudioClip clip)
        {
            if (clip == null || !IsSfxEnabled())
            {
                return;
            }

            sfxSource.PlayOneShot(clip);
        }

        /// <summary>
        /// Plays the sound AssetCache holds under key; AssetCache reads the file and hands the
        /// clip to PlayExtraSoundClip.
        /// </summary>
        public void PlayAssetCacheSound(string key)
        {
            if (!IsSfxEnabled() || AssetCache.Instance == null)
            {
                return;
            }

            AssetCache.Instance.PlayAudio(key);
        }

        public void StopAssetCacheSound()
        {
            extraSource.Stop();
        }

        /// <summary>
        /// Plays a downloaded clip in place of the previous one.
        /// </summary>
        public void PlayExtraSoundClip(AudioClip clip)
        {
            if (clip == null || !IsSfxEnabled())
            {
                return;
            }

            extraSource.Stop();
            extraSource.clip = clip;
            extraSource.Play();
        }
        #endregion
    }
}
