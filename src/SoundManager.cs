/*
 * Keeps music and sound on/off settings in PlayerPrefs under "music" and "sound", and plays clips
 * through AudioSources on created GameObjects. Looping clips are treated as background music and
 * share one reusable object held in _loopSource. Each non-looping clip gets its own object, which
 * is destroyed after the clip's length. _musicEnable is false until Init or the MusicEnable setter
 * assigns it, so looping clips do not play before then. Turning sound off goes through FairyGUI's
 * Stage.DisableSound.
 */
using DG.Tweening;
using FairyGUI;
using UnityEngine;

/// <summary>
/// 游戏中音效管理器
/// </summary>
public class SoundManager
{
    #region 静态数据或方法
    //---静态变量----
    /// <summary>
    /// 背景音乐
    /// </summary>
    static GameObject _loopSource;
    /// <summary>
    /// 是否允许背景音乐播放,如果已经没有用户配置则设置默认的.否则取用户设置的
    /// </summary>
    static bool _musicEnable;
    //---静态方法---

    /// <summary>
    /// 第一次没有记录则数次默认音效配置并且音乐开启效果打开,如果游戏过程中关闭音效则需要关闭其他所有的音乐
    /// </summary>
    public static void Init()
    {
        // A first run is detected by the "music" key alone, and both keys are then written as on.
        if (!PlayerPrefs.HasKey("music"))
        {
            PlayerPrefs.SetInt("music", 1);
            PlayerPrefs.SetInt("sound", 1);
            _musicEnable = true;
        }
        else
        {
            // Any stored value other than 1 counts as off.
            _musicEnable = PlayerPrefs.GetInt("music") == 1;
            if (PlayerPrefs.GetInt("sound") != 1)
            {
                // Only the off case is applied here; sound is left as the Stage has it when the
                // setting is on.
                Stage.inst.DisableSound();
            }
        }
    }
    /// <summary>
    /// 控制音乐开关
    /// </summary>
    public static bool MusicEnable
    {
        set
        {
            _musicEnable = value;
            if (value)
            {
                PlayerPrefs.SetInt("music", 1);
            }
            else
            {
                PlayerPrefs.SetInt("music", 0);
                // Every object tagged "Sound" is destroyed, including the shared loop source.
                // _loopSource then tests false, so the next looping PlaySound creates a new one.
                GameObject[] sounds = GameObject.FindGameObjectsWithTag("Sound");
                foreach (GameObject sound in sounds)
                {
                    GameObject.Destroy(sound);
                }
            }
        }
        get
        {
            return _musicEnable;
        }
    }

    /// <summary>
    /// 控制声音开关
    /// </summary>
    public static bool SoundEnable
    {
        set
        {
            if (value)
            {
                PlayerPrefs.SetInt("sound", 1);
                Stage.inst.EnableSound();
            }
            else
            {
                PlayerPrefs.SetInt("sound", 0);
                Stage.inst.DisableSound();
            }
        }
        get
        {
            // The value is read from PlayerPrefs on each call; GetInt returns 0 for a missing key,
            // which reads as off.
            return PlayerPrefs.GetInt("sound") == 1;
        }
    }

    /// <summary>
    /// 播放音效
    /// </summary>
    /// <param name="clip"></param>
    /// <param name="loop"></param>
    /// <param name="volume"></param>
    public static void PlaySound(AudioClip clip, bool loop = true, float volume = 1f)
    {
        if (clip == null)
        {
            return;
        }
        // The loop flag decides which switch applies: looping clips follow MusicEnable and
        // one-shots follow SoundEnable.
        if (loop && !MusicEnable)
        {
            return;
        }
        if (!loop && !SoundEnable)
        {
            return;
        }
        if (loop)
        {
            // Unity's bool conversion is false both for null and for a destroyed object, so either
            // case builds a fresh source.
            if (!_loopSource)
            {
                _loopSource = new GameObject("sound");
                _loopSource.tag = "Sound";
                AudioSource s = _loopSource.AddComponent<AudioSource>();
                Play(clip, loop, volume, s);
            }
            else
            {
                AudioSource s = _loopSource.GetComponent<AudioSource>();
                s.DOKill();
                // Play sets the volume again, which replaces any level left partway through an
                // earlier fade.
                Play(clip, loop, volume, s);
            }
        }
        else
        {
            GameObject oneShot = new GameObject("sound");
            oneShot.tag = "sound";
            AudioSource s = oneShot.AddComponent<AudioSource>();
            Play(clip, loop, volume, s);
            // The object is destroyed after clip.length seconds, which is one full play of the
            // non-looping clip.
            GameObject.Destroy(oneShot, clip.length);
        }

    }

    /// <summary>
    /// 播放具体的audio的audioSource
    /// </summary>
    /// <param name="audioS"></param>
    static void Play(AudioClip clip, bool loop, float volume, AudioSource audioS)
    {
        audioS.clip = clip;
        audioS.loop = loop;
        audioS.volume = volume;
        audioS.Play();
    }

    /// <summary>
    /// 播放背景音乐
    /// </summary>
    /// <param name="bundleName"></param>
    public static void PlayBackGroundMusic(string bundleName)
    {
        // The clip is loaded by Resources path. A missing asset gives null, which PlaySound
        // returns on, and the default loop=true routes the clip through the music switch.
        AudioClip clip = Resources.Load<AudioClip>(bundleName);
        PlaySound(clip);
    }

    internal static void StopBackGroundMusic()
    {
        if (_loopSource)
        {
            AudioSource audioS = _loopSource.GetComponent<AudioSource>();
            // The source is kept for reuse. PlaySound kills this fade before it plays the next track
            // on it, so the fade does not carry into that track.
            audioS.DOFade(0, 0.2f).OnComplete(delegate ()
            {
                // Only the clip is cleared when the fade ends; the volume stays at 0 until Play
                // sets it again.
                audioS.clip = null;
            });
        }
    }
    #endregion
}
