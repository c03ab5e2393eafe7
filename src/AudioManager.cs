/*
 * Plays background music and one-shot sound effects for the whole game from one object that
 * survives scene loads. Start creates four looping music sources that play silently from the
 * outset. The Play, Stop and delayed methods only set target volumes, and Update moves each source
 * toward its target at a fixed rate, so a track change is a crossfade. Each sound effect gets its
 * own temporary GameObject, tracked as a SoundEffect, which may fade near the clip end and is
 * destroyed once it stops playing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Pairs a playing AudioSource with the volume it started at, so the fade scales from that base and
/// not from the already lowered current volume.
/// </summary>
public class SoundEffect {
    public AudioSource source;
    public float volume;
    public bool fadeout;
    /// <summary>
    /// Length in seconds of the clip tail over which a fading effect is turned down; it is shared
    /// by every SoundEffect.
    /// </summary>
    public static float fadeOutTime = 1.0f; // s

    public SoundEffect(AudioSource source, float volume, bool fadeout) {
        this.source = source;
        this.volume = volume;
        this.fadeout = fadeout;
    }

    /// <summary>
    /// Turns the remaining fraction of the fade window into a volume multiplier by square root, so
    /// the volume falls slowly at first and steeply at the end; 0.25 remaining gives 0.5, and 0
    /// gives silence.
    /// </summary>
    public static float fadeOut(float remainRatio) {
        return Mathf.Pow(remainRatio, 0.5f);
    }

    public void UpdateSoundEffect() {
        // Seconds left in the clip; the fade starts only once this drops below fadeOutTime, and
        // effects without fadeout keep their set volume.
        var remain = source.clip.length - source.time;
        if (fadeout && remain < SoundEffect.fadeOutTime) {
            var fadeOutVolumeMultiplier = fadeOut(remain / SoundEffect.fadeOutTime);
            source.volume = volume * fadeOutVolumeMultiplier;
        }
    }

    public bool isEnd() {
        return ! source.isPlaying;
    }
}

public class AudioManager : MonoBehaviour {
    private static readonly string BGM_ON_KEY = "BGM_ON";
    private static readonly string SFX_ON_KEY = "SFX_ON";
    public static readonly float BGMVolume = 0.6f;
    public static readonly float SEVolume = 0.6f;
    public static readonly float ButtonVolume = 0.2f;

    public AudioClip CubeMakeSfx;
    public AudioClip[] BlockBlockSFXs;
    public float BlockBlockPitch = 1.0f;
    public AudioClip BGM_Basic_UI;
    public AudioClip BGM_Basic_Game;
    public AudioClip BGM_Daily_UI;
    public AudioClip BGM_Daily_Game;
    public AudioClip ButtonOK, ButtonCancel;
    public AudioClip GameClear;

    private static AudioManager instance;

    private List<SoundEffect>  SEs = new List<SoundEffect>();

    private float BGMFadeSpeed = 0.25f;
    private AudioSource BasicGameBGMSource;
    private AudioSource BasicUIBGMSource;
    private AudioSource ChallengeGameBGMSource;
    private AudioSource ChallengeUIBGMSource;
    private AudioSource DailyGameBGMSource;
    private AudioSource DailyUIBGMSource;
    private float targetBasicGameVolume;
    private float targetBasicUIVolume;
    private float targetChallengeGameVolume;
    private float targetChallengeUIVolume;
    private float targetDailyGameVolume;
    private float targetDailyUIVolume;

    /// <summary>
    /// Generation counter raised by every ClearTargetVolume; a delayed play compares it to learn
    /// whether another music request came in while it waited.
    /// </summary>
    private int bgmIdx = 0;
    private bool pause;

    public static AudioManager Instance { get { return instance; } }

    // Use this for initialization
    void Awake() {
        instance = this;

        DontDestroyOnLoad(this.gameObject);
    }

    void Start()
    {
        // Every music clip starts looping at volume zero here, so later track changes only need
        // new targets; Update reads these sources every frame without a null check.
        BasicGameBGMSource = CreateBGMObj(BGM_Basic_Game);
        BasicUIBGMSource = CreateBGMObj(BGM_Basic_UI);
        DailyGameBGMSource = CreateBGMObj(BGM_Daily_Game);
        DailyUIBGMSource = CreateBGMObj(BGM_Daily_UI);
    }

    public bool IsBGMOn
    {
        get
        {
            // An unset key reads as 1, so music is on by default; any positive stored value counts
            // as on.
            return PlayerPrefs.GetInt(BGM_ON_KEY, 1) > 0;
        }
        set
        {
            PlayerPrefs.SetInt(BGM_ON_KEY, value ? 1 : 0);
        }
    }

    public bool IsSFXOn
    {
        get
        {
            return PlayerPrefs.GetInt(SFX_ON_KEY, 1) > 0;
        }
        set
        {
            PlayerPrefs.SetInt(SFX_ON_KEY, value ? 1 : 0);
        }
    }

    public void PlayGameBGM(GameMode mode)
    {
        if(mode == GameMode.Daily)
        {
            ClearTargetVolume();
            targetDailyGameVolume = BGMVolume;
            
        }
        else
        {
            ClearTargetVolume();
            targetBasicGameVolume = BGMVolume;
            
        }
    }

    public void PlayUIBGM(GameMode mode)
    {
        if (mode == GameMode.Daily)
        {
            ClearTargetVolume();
            targetDailyUIVolume = BGMVolume;

            
        }
        else
        {
            ClearTargetVolume();
            targetBasicUIVolume = BGMVolume;
            
        }
    }

    public void ClearTargetVolume()
    {
        // Zeroing every target before raising one makes the old track fade out while the new one
        // fades in, and raising the counter cancels any pending PlayBGMAfter.
        bgmIdx++;
        targetBasicGameVolume = 0;
        targetBasicUIVolume = 0;
        targetDailyGameVolume = 0;
        targetDailyUIVolume = 0;
    }

    public void StopBGM()
    {
        ClearTargetVolume();
    }

    public void PlayBGMAfter(bool isGame, GameMode mode, float delay)
    {
        StartCoroutine(PlayBGMAfterSecond(isGame, mode, delay));
    }

    IEnumerator PlayBGMAfterSecond(bool isGame, GameMode mode, float delay)
    {
        // Taken before the wait; if any Play or Stop call ran in the meantime the counter no
        // longer matches and this request is dropped, so a stale delayed track cannot replace a
        // newer choice.
        float idxStart = bgmIdx;

        yield return new WaitForSeconds(delay);

        if (idxStart == bgmIdx)
        {
            if (isGame)
            {
                PlayGameBGM(mode);
            }
            else
            {
                PlayUIBGM(mode);
            }
        }
    }

    public void Pause()
    {
        pause = true;
    }

    public void Resume()
    {
        pause = false;
    }

    void UpdateVolume(AudioSource source, float targetVolume)
    {
        if (targetVolume != source.volume)
        {
            float volumeDiff = targetVolume - source.volume;
            float smoothStep = BGMFadeSpeed * Time.deltaTime;

            // Moves by a fixed step per frame and snaps once within one step, so it never
            // overshoots; with BGMFadeSpeed 0.25 and a 0.02 s frame the step is 0.005, so fading
            // from 0 to BGMVolume 0.6 takes about 2.4 seconds.
            if (Mathf.Abs(volumeDiff) > smoothStep)
            {
                source.volume = source.volume + (smoothStep * Mathf.Sign(volumeDiff));
            }
            else
            {
                source.volume = targetVolume;
            }
        }
    }

    // Update is called once per frame
    void Update()
    {
        // Sound Effect

        // remove end sfx
        for (int i = 0; i < SEs.Count;) {
            // The index only advances when nothing was removed, because RemoveAt shifts the next
            // entry into slot i.
            if (SEs[i].isEnd()) {
                Destroy(SEs[i].source.gameObject);
                SEs.RemoveAt(i);
            } else {
                SEs[i].UpdateSoundEffect();
                i++;
            }
        }

        if (IsBGMOn && !pause)
        {
            UpdateVolume(BasicGameBGMSource, targetBasicGameVolume);
            UpdateVolume(BasicUIBGMSource, targetBasicUIVolume);
            UpdateVolume(DailyGameBGMSource, targetDailyGameVolume);
            UpdateVolume(DailyUIBGMSource, targetDailyUIVolume);
           
        }
        else
        {
            // While music is off or paused the volumes drop to zero at once but the targets are
            // kept, so on resuming each source fades back in from zero; the clips keep looping all
            // the while.
            BasicGameBGMSource.volume = 0;
            BasicUIBGMSource.volume = 0;
            DailyGameBGMSource.volume = 0;
            DailyUIBGMSource.volume = 0;
        }
    }

    public AudioSource CreateBGMObj(AudioClip clip)
    {
        GameObject bgmObj = new GameObject("BGM_" + clip.name);
        AudioSource bgmSource = bgmObj.AddComponent<AudioSource>();
        bgmSource.transform.parent = transform;
        bgmSource.transform.localPosition = Vector3.zero;

        bgmSource.clip = clip;
        bgmSource.volume = 0;
        bgmSource.loop = true;
        bgmSource.Play();
        return bgmSource;
    }

    public void PlaySE(
        AudioClip clip, 
        Vector3 position, 
        float volume, 
        float pitch = 1.0f,
        bool fadeout = false) {

        if (!clip) {
            return;
        }


        if (!IsSFXOn)
        {
            return;
        }

        volume = Mathf.Clamp01(volume);

        GameObject soundEffectObj = new GameObject("SE");
        AudioSource soundSource = soundEffectObj.AddComponent<AudioSource>();
        soundSource.transform.parent = this.transform;
        soundSource.transform.position = position;
        soundSource.clip = clip;
        soundSource.volume = volume;
        soundSource.pitch = pitch;
        soundSource.Play();

        var se = new SoundEffect(soundSource, volume, fadeout);
        // Applying the fade at once means a clip shorter than fadeOutTime starts at its reduced
        // volume rather than playing one frame at full volume.
        se.UpdateSoundEffect();
        SEs.Add(se);
    }

    public void PlayCubeMakeSound(Vector3 position, float volume)
    {
        PlaySE(CubeMakeSfx, position, volume, 1.0f, false);
    }

    public void PlayBlockBlockSound(Vector3 position, float volume)
    {
        if(BlockBlockSFXs.Length <= 0)
        {
            return;
        }
        // The integer Range excludes its upper bound, so any clip in the array can be picked and
        // the index stays in range.
        int i = UnityEngine.Random.Range(0, BlockBlockSFXs.Length);
        AudioClip clip = BlockBlockSFXs[i];

        PlaySE(clip, position, volume, BlockBlockPitch, fadeout: false);
    }

    public void PlayButtonSound(ButtonSound sound)
    {
        // Values other than OK and Cancel match no case and play nothing.
        switch(sound)
        {
            case ButtonSound.OK:
                PlaySE(ButtonOK, Vector3.zero, ButtonVolume);
                break;

            case ButtonSound.Cancel:
                PlaySE(ButtonCancel , Vector3.zero, ButtonVolume);
                break;
        }
    }

    public void PlayGameClear()
    {
        PlaySE(GameClear, Vector3.zero, SEVolume);
    }
}
