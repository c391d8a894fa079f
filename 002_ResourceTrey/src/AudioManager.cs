/*
 * Plays game sound by key from a table in Resources/Data/soundlist, using one AudioSource for
 * background music and one for effects. Init runs once: it adds both sources and an AudioListener,
 * loads the table into a dictionary, applies the saved BGM and FX settings, and raises
 * ActionLoadAll. Play picks the source from the entry's PlayType unless one is passed in. BG_LOOP
 * clips load on first play and all others at load time. Turning background sound off pauses it so
 * it can resume, while turning effects off stops them and drops later effect plays.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using LitJson;

/// <summary>
/// One row of the sound table; LoadList fills every property.
/// </summary>
public class AudioInfo
{
    public AudioInfo()
    {
        switch (playType)
        {
            case AudioManager.PlayType.BG_LOOP:
                break;
            case AudioManager.PlayType.BG_ONCE:
                break;
            case AudioManager.PlayType.FX_ONCE:
                break;
            case AudioManager.PlayType.FX_LOOP:
                break;
        }
    }

    // 속성
    public int ID { get; set; }
    public string fileName { get; set; }

    // 속성 : PlayType
    public AudioManager.PlayType playType { get; set; }

    // 속성 : AudioClip
    public AudioClip audioClip { get; set; }

    public void Play()
    {
    }
}

public class AudioManager : MonoBehaviour
{
    #region [ Delegate ]
    // 델리게이트
    public static event Action ActionLoadAll = () => { };
    #endregion

    #region [ Static Area ]
    private static AudioManager _instance = null;
    #endregion

    #region [ Field Area ]
    // Setting
    [HideInInspector]
    public string curBGMKey = string.Empty; // bgm 키 (bgm->보이스->bgm 전환시 이전 값 기억하기 위해 이렇게 처리)
    [HideInInspector]
    public bool enableBG { get; set; }
    [HideInInspector]
    public bool enableFX { get; set; }

    // AudioList
    private Dictionary<string, AudioInfo> audioList;

    // AudioSource
    private AudioSource audioSourceBG;
    private AudioSource audioSourceFX;

    // bool
    private bool isLoaded = false;
    #endregion

    #region [ Enum Area ]
    public enum PlayType
    {
        BG_LOOP,
        BG_ONCE,
        FX_ONCE,
        FX_LOOP
    }
    #endregion

    #region [ Event Logic Area ]
    /// <summary>
    /// Holds the running fade, so a new fade request stops it first and two fades never write the
    /// volume together.
    /// </summary>
    private Coroutine volumeControllCoroutine = null;

    public void BgmVolumeSilent()
    {
        if (volumeControllCoroutine != null)
            StopCoroutine(volumeControllCoroutine);

        // Fades the background to 0.2 over about one second; BgmVolumeResume fades it back to 1.
        volumeControllCoroutine = StartCoroutine(BgmVolumeUpdate(0.2f, 1f));
    }

    public void BgmVolumeResume()
    {
        if (volumeControllCoroutine != null)
            StopCoroutine(volumeControllCoroutine);

        volumeControllCoroutine = StartCoroutine(BgmVolumeUpdate(1f, 1f));
    }

    /// <summary>
    /// Moves the volume from its current value toward targetVol at the constant rate dist/time per
    /// second. Example: going from 1 to 0.2 over 1 s gives a speed of -0.8, so a 0.02 s frame
    /// lowers the volume by 0.016. Does nothing when there is no background clip or the target is
    /// outside 0..1.
    /// </summary>
    IEnumerator BgmVolumeUpdate(float targetVol, float time)
    {
        if (audioSourceBG == null || audioSourceBG.clip == null)
            yield break;

        if (targetVol < 0f || targetVol > 1f)
            yield break;

        float from = audioSourceBG.volume;
        float to = targetVol;
        float dist = to - from;
        float speed = dist / time;

        float value = from;
        // A gap under 0.01 is set at once instead of faded.
        if (Mathf.Abs(dist) < 0.01f)
        {
            audioSourceBG.volume = to;
            yield break;
        }

        // Runs while a frame's deltaTime is below time; the real stop test is after the yield,
        // once value has reached or crossed the target.
        while (Time.deltaTime < time && dist != 0)
        {
            value += (speed * Time.deltaTime);

            audioSourceBG.volume = value;
            // Keeps the volume within 0..1 at each step.
            if (audioSourceBG.volume < 0f)
                audioSourceBG.volume = 0f;
            else if (audioSourceBG.volume > 1f)
                audioSourceBG.volume = 1f;

            yield return null; //한 프레임동안 while문 처리를 멈춘다.

            float remainDist = to - value;

            // The sign of dist gives the direction; once the remaining gap is zero or has the
            // opposite sign, the target has been reached.
            if (dist < 0 && remainDist >= 0) // <-----from / to----->
                break;
            else if (dist > 0 && remainDist <= 0) // -----from>      <to------
                break;
                
        }
    }

    #endregion

    #region [ CreateInstance ]
    /// <summary>
    /// Creates a host object on first access; AddComponent runs Awake immediately, which sets
    /// _instance before it is returned.
    /// </summary>
    public static AudioManager instance { get
        {
            if (_instance == null)
            {
                GameObject go = new GameObject("AudioManager");
                go.AddComponent<AudioManager>();
            }

            return _instance;
        }
    }
    #endregion

    #region [ Main Logic Area ]
    void Awake()
    {
        DontDestroyOnLoad(this);
        _instance = this;
    }

    public void Init()
    {
        // Repeated calls return early, so the sources and the listener are added only once.
        if (isLoaded) return;

        // AudioSouce
        audioSourceBG = gameObject.AddComponent<AudioSource>();
        audioSourceFX = gameObject.AddComponent<AudioSource>();
        gameObject.AddComponent<AudioListener>();

        // 오디오 리스트 로드
        LoadList();
        // Runs after the sources exist, because SetEnableBG and SetEnableFX change their volume
        // and play state.
        LoadSetting();

        isLoaded = true;

        if (ActionLoadAll != null)
            ActionLoadAll();
    }

    public AudioSource GetAudioSourceBG()
    {
        return audioSourceBG;
    }

    public AudioSource GetAudioSourceFX()
    {
        return audioSourceFX;
    }

    /// <summary>
    /// 세팅 로드
    /// </summary>
    private void LoadSetting()
    {
        SetEnableBG(TotalManager.instance.settingData.isBGM);
        SetEnableFX(TotalManager.instance.settingData.isSoundFX);
    }

    /// <summary>
    /// 오디오 리스트를 로드
    /// </summary>
    private void LoadList()
    {
        #region JSON파싱 방식
        // Expects an AUDIO object whose entries hold SOUND_ID, FILE_NAME and SOUND_KIND.
        // SOUND_KIND is cast by enum order, so 0 is BG_LOOP, 1 BG_ONCE, 2 FX_ONCE and 3 FX_LOOP.
        TextAsset textAsset = Resources.Load<TextAsset>("Data/soundlist"); // 데이터 로드

        JsonData jsonData = JsonIO.StringToJson(textAsset.text); // 파싱
        JsonData itemData = jsonData["AUDIO"]; // 배열 가져오기

        ICollection<string> keys = itemData.Keys; // index 가져오기

        // The dictionary is rebuilt on each call; Add throws on a repeated key.
        audioList = new Dictionary<string, AudioInfo>();

        foreach (string key in keys)
        {
            JsonData item = itemData[key];
            // Null entries are skipped, not added.
            if (item == null)
                continue;

            AudioInfo audioInfo = new AudioInfo();
            audioInfo.audioClip = null;
            audioInfo.ID = (int)item["SOUND_ID"];
            audioInfo.fileName = (string)item["FILE_NAME"];
            audioInfo.playType = (AudioManager.PlayType)(int)item["SOUND_KIND"];

            if (audioInfo.playType != PlayType.BG_LOOP)
            {
                // Clips load through ResourceTrey from the Sounds folder.
                audioInfo.audioClip = ResourceTrey.ResourceTrey.Load<AudioClip>("Sounds/" + audioInfo.fileName);
            }
            else
            {
                // BG_LOOP는 처음에 로딩 하지 않는다.
                audioInfo.audioClip = null;
            }

            audioList.Add(key, audioInfo);
        }
        #endregion
    }

    /// <summary>
    /// AudioInfo 가져오기
    /// </summary>
    private AudioInfo GetAudioInfo(string key)
    {
        if (audioList == null)
            return null;

        if (audioList.ContainsKey(key))
            return audioList[key];
        else
        {
            return null;
        }
    }
    #endregion

    #region [ Play Area ]
    /// <summary>
    /// 플레이
    /// </summary>
    public void Play(string key, AudioSource audioSource = null)
    {
        // Unknown keys only log a message.
        AudioInfo audioInfo = GetAudioInfo(key);
        if (audioInfo != null)
        {
            AudioSource tempAudioSource = audioSource;
            // 오디오 소스가 없으면 타입으로 구분한다.
            if (tempAudioSource == null)
            {
                // curBGMKey is set here only for background entries routed automatically; with an
                // explicit source it changes only when the clip below changes.
                if (audioInfo.playType == PlayType.BG_LOOP || audioInfo.playType == PlayType.BG_ONCE)
                {
                    curBGMKey = key;
                    tempAudioSource = audioSourceBG;
                }
                else
                {
                    tempAudioSource = audioSourceFX;
                }
            }

            if (audioInfo.playType == PlayType.BG_LOOP || audioInfo.playType == PlayType.BG_ONCE)
            {
                // BG 사운드는 재생 및 정지로 사용 하므로 Stop 하지 않는다.
                // BG_LOOP는 리소스를 로딩 하지 않고 계속 유지 하므로 이곳에서 처리 한다.
                if (audioInfo.audioClip == null)
                {
                    audioInfo.audioClip = ResourceTrey.ResourceTrey.Load<AudioClip>("Sounds/" + audioInfo.fileName);
                }

                // Compares against the clip already on the source, so replaying the current track
                // keeps the clip and just calls Play again at full volume.
                if (tempAudioSource.clip != audioInfo.audioClip)
                {
                    // BG 사운드는 다른 BG사운드와 다를 경우 새로 셋팅하고 틀어준다.
                    curBGMKey = key;
                    tempAudioSource.clip = audioInfo.audioClip;
                    // BG_LOOP loops, while BG_ONCE plays once.
                    tempAudioSource.loop = audioInfo.playType == PlayType.BG_LOOP;
                    tempAudioSource.volume = 1f;
                    tempAudioSource.Play();
                }
                else
                {
                    // BG 사운드는 다른 BG사운드와 같을 경우 재생만 시킨다.
                    tempAudioSource.volume = 1f;
                    tempAudioSource.Play();
                }

                // Enable이 false면 무조건 정지 시킨다.
                if (!enableBG)
                    tempAudioSource.Pause();
            }
            else if (audioInfo.playType == PlayType.FX_LOOP)
            {
                // With effects off, a looping effect is not started at all.
                if (!enableFX) return;

                // FX 사운드 LOOP
                tempAudioSource.clip = audioInfo.audioClip;
                tempAudioSource.loop = true;
                tempAudioSource.Play();
            }
            else
            {
                // One-shot effects use PlayOneShot, so they can overlap each other and do not
                // replace a looping effect clip on the same source; they are skipped when effects
                // are off.
                if (!enableFX) return;

                // FX 사운드 1회
                tempAudioSource.PlayOneShot(audioInfo.audioClip);
            }
        }
        else
        {
            EFDebug.Log("AudioInfo does not exist : [" + key + "]");
        }
    }

    /// <summary>
    /// Stops background music. curBGMKey is cleared unless saveCurBGMKey is true, which lets a
    /// caller replay the same key later.
    /// </summary>
    public void StopBG(bool saveCurBGMKey=false)
    {
        if (audioSourceBG)
        {
            audioSourceBG.Stop();
        }

        if(saveCurBGMKey==false)
        {
            curBGMKey = string.Empty;
        }
    }

    public void SetVolume(float volume)
    {
        // Sets the global listener volume, so it scales background and effects together.
        AudioListener.volume = volume;
    }

    /// <summary>
    /// Needs Init first, because audioSourceBG is created there. Pause and UnPause keep the
    /// playback position, so music resumes where it stopped.
    /// </summary>
    public void SetEnableBG(bool enableSound)
    {
        audioSourceBG.volume = 1f; // 나중에 다시 enable 시킬때 무조건 1볼륨으로 초기화 해준다,
        this.enableBG = enableSound;
        if (this.enableBG)
            audioSourceBG.UnPause();
        else
            audioSourceBG.Pause();
    }

    public void SetEnableFX(bool enableSound)
    {
        audioSourceFX.volume = 1f;
        this.enableFX = enableSound;
        // Stop also ends a looping effect, and enabling effects again does not restart it.
        if (!this.enableFX)
            audioSourceFX.Stop();
    }
    #endregion
}
