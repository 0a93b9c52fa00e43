/*
 * Manages a Unity scene's audio by the names of its child GameObjects. Awake indexes each child's
 * AudioSource into a dictionary of lists; the play, stop and fade methods look sounds up by name
 * and mostly use the first entry, while PlayMultipleAudio adds clones up to maxAudioCount.
 * Background music is held in loopBgm and, during a transition, in pendingBgm; fades run as
 * coroutines on unscaled real time, and a callback replaces loopBgm once a crossfade ends. Two
 * bindable switches are saved to PlayerPrefs and reapplied in OnEnable: sound mutes only the music
 * sources, effect mutes the rest and sets isSoundMute, which most play calls check. A static
 * helper scans three asset folders and writes source text for an AudioName constants class.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Text;
using System;
using Gravity.DataBinding;

/*
* 已改爲手動更新
* 聲音配置文件名字空間 ：AudioName.ClassName.FileName
*/
public class GameAudioManager : BindableMonoBehaviour
{

    /// <summary>
    /// Fade-out length in seconds, read only by FadeOutBgm.
    /// </summary>
    public static float bgmFadeOutTime = 2.0f;
    /// <summary>
    /// Pairs an AudioSource with its lookup name; owner lets StopMultipleAudio stop only the
    /// instances a given caller started.
    /// </summary>
    [Serializable]
    public class MultipleAudioUnit
    {
        public string audioName;
        public AudioSource audio;
        /// <summary>
        /// Compared by reference in StopMultipleAudio and overwritten whenever PlayMultipleAudio
        /// reuses the unit; units indexed in Awake start with null.
        /// </summary>
        internal object owner;
    }
    //循環播放背景音樂

    public AudioSource loopBgm;
    //最大聲音播放數，多聲音播放使用
    public int maxAudioCount = 10;
	//啓動聲音管理模式
	public bool enableMultipleAudio;
    //聲效音量
    public float maxSfxVolume;
    //當前聲音使用場景標記
    public AudioUsage currentUsage;
    //聲效目錄路徑，跟據需求目錄
    private const string commonPath = "Assets/Audio/Common";
    /// <summary>
    /// Like commonPath, read only by OutputAudioEnum, which hands them to Directory.GetFiles, so
    /// they resolve against the process working directory.
    /// </summary>
    private const string inGamePath = "Assets/Audio/InGameAudio";
    private const string mainMenuPath = "Assets/Audio/MainMenuAudio";

    /// <summary>
    /// Serves both as the PlayerPrefs key and as the change name given to SetProperty, so renaming
    /// it also changes the saved key.
    /// </summary>
    public const string SoundSwitchString = "SoundSwitch";
    public const string EffectSwitchString = "EffectSwitch";
    //聲音靜音
    private bool isSoundMute;
    //聲音管理Unit
    private Dictionary<string, List<MultipleAudioUnit>> mutipleAudioDictionary;
	//預製件
	public GameObject baseAudioPrefab;
    //一組遊戲中，上個播放的bgm名字
    public static string previousBgm;
    /// <summary>
    /// Filled together with previousBgm by StoreBgmState; being static, both outlive this
    /// component.
    /// </summary>
    public static float bgmPlayTime;
    //等待中的bgm
    private AudioSource pendingBgm;

    /// <summary>
    /// Set by Awake and cleared by OnDisable; while it is null the getter falls back to
    /// FindObjectOfType, which does not return inactive objects.
    /// </summary>
    private static GameAudioManager instance;
    public static GameAudioManager Instance
    {
        get
        {
            if (!instance)
            {
                instance = FindObjectOfType(typeof(GameAudioManager)) as GameAudioManager;
            }
            return instance;
        }
    }

    /// <summary>
    /// Backing field for the music switch; SetSoundSwitch applies it to loopBgm and pendingBgm
    /// only.
    /// </summary>
    private bool soundSwitch;
    public bool SoundSwitch
    {
        get
        {
            return soundSwitch;
        }
        set
        {
            // Order: notify bindings, apply the mute, then write and flush PlayerPrefs, so even
            // the assignments in InitSetting write to disk.
            SetProperty(ref soundSwitch, value, SoundSwitchString);
            SetSoundSwitch(value);
            PlayerPrefsSetBool(SoundSwitchString, value);
        }
    }
    /// <summary>
    /// Backing field for the effect switch; SetEffectSwitch applies it to every indexed source
    /// except the current and pending music and mirrors it into isSoundMute.
    /// </summary>
    private bool effectSwitch;
    public bool EffectSwitch
    {
        get
        {
            return effectSwitch;
        }
        set
        {
            SetProperty(ref effectSwitch, value, EffectSwitchString);
            SetEffectSwitch(value);
            PlayerPrefsSetBool(EffectSwitchString, value);
        }
    }

    /// <summary>
    /// Created in Start, so both stay null until Start runs; each one flips its switch through the
    /// property setter.
    /// </summary>
    public ICommand SoundSwitchCommand { get; private set; }
    public ICommand EffectSwitchCommand { get; private set; }
    // Use this for initialization
    void Awake()
    {
        // Every direct child is expected to carry an AudioSource, because its playOnAwake is
        // written at once.
        mutipleAudioDictionary = new Dictionary<string, List<MultipleAudioUnit>>();
        //搜集聲音子節點 multipleAudioDictionary
        foreach (Transform v in transform)
        {
            MultipleAudioUnit newUnit = new MultipleAudioUnit() { audioName = v.name, audio = v.GetComponent<AudioSource>() };
            newUnit.audio.playOnAwake = false;
            // When children share a name, only the first one found is indexed.
            if (!mutipleAudioDictionary.ContainsKey(newUnit.audioName))
                mutipleAudioDictionary.Add(newUnit.audioName, new List<MultipleAudioUnit>() { newUnit });
        }
        // Clears any global listener pause left over from before.
        AudioListener.pause = false;
        // Replaces whatever instance the getter may have found earlier.
        instance = this;
    }

    void OnEnable()
    {
        // Awake runs before OnEnable, so the dictionary already exists when InitSetting reaches
        // SetEffectSwitch.
        if (loopBgm != null && !loopBgm.isPlaying)
        {
            loopBgm.Play();
        }
        InitSetting();
    }
    void Start()
    {
        // The commands are created before the source is registered with BindingManager under the
        // name "GameAudioManager".
        SoundSwitchCommand = new RelayCommand(SwitchSoundAction);
        EffectSwitchCommand = new RelayCommand(SwitchEffectAction);
        BindingManager.Instance.AddSource(this, "GameAudioManager");
    }
    void OnDisable()
    {
        instance = null;
    }
    void OnDestroy()
    {
        BindingManager.Instance.RemoveSource(this);
    }
    private void SwitchSoundAction()
    {
        SoundSwitch = !SoundSwitch;
    }
    private void SwitchEffectAction()
    {
        EffectSwitch = !EffectSwitch;
    }

    /// <summary>
    /// Unpauses loopBgm only when UpdateSoundSetting, after rereading the saved sound switch,
    /// reports it unmuted.
    /// </summary>
    void ResumeAudioPlay()
    {
        if (loopBgm != null)
        {
            if (!UpdateSoundSetting())
            {
                loopBgm.UnPause();
            }
        }
    }

    private void InitSetting()
    {
        // A key that was never saved reads as true, and the property setters apply and store each
        // value.
        SoundSwitch = PlayerPrefsGetBool(SoundSwitchString);
        EffectSwitch = PlayerPrefsGetBool(EffectSwitchString);
    }
    private bool UpdateSoundSetting()
    {
        if (loopBgm != null)
        {
            loopBgm.mute = !PlayerPrefsGetBool(SoundSwitchString);
        }
        // True only when loopBgm exists and is now muted; with no music it returns false.
        return loopBgm && loopBgm.mute;
    }

    void PlayerPrefsSetBool(string name, bool value)
    {
        // PlayerPrefs has no bool type, so the value is stored as 0 or 1 and flushed at once.
        PlayerPrefs.SetInt(name, !value ? 0 : 1);
        PlayerPrefs.Save();
    }
    bool PlayerPrefsGetBool(string name)
    {
        // A missing key means on, so a first run starts with sound and effects enabled.
        if (!PlayerPrefs.HasKey(name))
            return true;
        return PlayerPrefs.GetInt(name) == 0 ? false : true;
    }
    /// <summary>
    /// 交叉渐变
    /// </summary>
    IEnumerator XFade(float duration, AudioSource a1, AudioSource a2, Action runOnEndFunction)
    {
        // a1 ramps linearly from its start volume to 0 while a2 ramps from its own volume toward
        // maxSfxVolume, but a2 is clamped to a1's start volume. Example: a1 0.8, a2 0,
        // maxSfxVolume 1, duration 2; at 1 s a1 is 0.4 and a2 is min(0.5, 0.8) = 0.5.
        float maxVolume = a1.volume;
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + duration;
        if (!a2.isPlaying)
            a2.Play();
        float a1Volume = a1.volume;
        float a2Volume = a2.volume;
        float percentage = 0;
        float a1Towards = 0;
        float a2Towards = 0;
        float destVolume = maxSfxVolume;
        // tempScale stays 1 on every pass, so multiplying by it leaves the volumes unchanged.
        float tempScale = 1f;
        while (Time.realtimeSinceStartup < endTime)
        {
            //防止偶爾的endtime 被改變
            tempScale = 1f;
			// When more than one duration remains, the window restarts from now, so percentage
			// starts again from 0 instead of going negative.
			if (endTime - Time.realtimeSinceStartup > duration)
			{
				startTime = Time.realtimeSinceStartup;
				endTime = startTime + duration;
			}
            percentage = (Time.realtimeSinceStartup - startTime) / duration;
            a1Towards = percentage * a1Volume;
            a2Towards = percentage * (destVolume - a2Volume);
            a1.volume = Mathf.Clamp((a1Volume - a1Towards) * tempScale, 0.0f, maxVolume);
            a2.volume = Mathf.Clamp((a2Towards + a2Volume) * tempScale, 0.0f, maxVolume);
            yield return null;
        }

        // a1 is silenced, stopped and rewound so a later Play starts from the beginning; a2 keeps
        // the volume of the last frame.
        a1.volume = 0;
        a1.Stop();
        a1.timeSamples = 0;

        if (runOnEndFunction != null)
            runOnEndFunction();
    }
    /// <summary>
    /// Linear fade from the current volume to 0; example volume 1 over 2 s gives 0.75 at 0.5 s.
    /// </summary>
    IEnumerator XOut(float duration, AudioSource a1, Action runOnEndFunction)
    {
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + duration;
        float a1Volume = a1.volume;
        float percentage = 0;
        float towards = 0;
        float tempScale = 1f;
        while (Time.realtimeSinceStartup < endTime)
        {
            tempScale = 1f;
            if (endTime - Time.realtimeSinceStartup > duration)
            {
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + duration;
            }
            percentage = (Time.realtimeSinceStartup - startTime) / duration;
            towards = percentage * a1Volume;
            a1.volume = Mathf.Clamp01((a1Volume - towards) * tempScale);
            yield return null;
        }

        // After the stop, volume is set back to maxSfxVolume so the next Play of this source is
        // audible.
        a1.volume = maxSfxVolume;
        a1.Stop();
        a1.timeSamples = 0;
        if (runOnEndFunction != null)
            runOnEndFunction();
    }
    /// <summary>
    /// Starts at 0 and rises to maxSfxVolume; example maxSfxVolume 0.6 over 3 s gives 0.2 at 1 s.
    /// </summary>
    IEnumerator XIn(float duration, AudioSource a1, Action runOnEndFunction)
    {
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + duration;
        float a1Volume = 0;
        float destVolume = maxSfxVolume;
        float towards = 0;
        float tempScale = 1f;
        a1.volume = a1Volume;
        if (!a1.isPlaying)
            a1.Play();
        while (Time.realtimeSinceStartup < endTime)
        {
            tempScale = 1f;
            if (endTime - Time.realtimeSinceStartup > duration)
            {
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + duration;
            }
            towards = (Time.realtimeSinceStartup - startTime) / duration * (destVolume - a1Volume);
            a1.volume = Mathf.Clamp01((towards + a1Volume) * tempScale);
            yield return null;
        }

        a1.volume = destVolume;
        if (runOnEndFunction != null)
            runOnEndFunction();
    }

    /// <summary>
    /// 淡入淡出檢查 暫不啓用
    /// </summary>
    IEnumerator XInOut(float inDuration, float outDuration, float waitTime, AudioSource a1)
    {

        // Fades in over inDuration, holds for waitTime, fades out over outDuration, then stops and
        // rewinds. The hold uses WaitForSeconds, which follows scaled time, unlike the real-time
        // ramps.
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + inDuration;
        float a1Volume = 0;
        float destVolume = maxSfxVolume;
        float towards = 0;
        float tempScale = 1f;
        a1.volume = a1Volume;

        if (!a1.isPlaying)
            a1.Play();
        while (Time.realtimeSinceStartup < endTime)
        {
            tempScale = 1f;
            if (endTime - Time.realtimeSinceStartup > inDuration)
            {
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + inDuration;
            }
            towards = (Time.realtimeSinceStartup - startTime) / inDuration * (destVolume - a1Volume);
            a1.volume = Mathf.Clamp01((towards + a1Volume) * tempScale);
            yield return null;
        }
        a1.volume = destVolume;
        yield return new WaitForSeconds(waitTime);
        startTime = Time.realtimeSinceStartup;
        endTime = startTime + outDuration;
        a1Volume = a1.volume;
        towards = 0;
        tempScale = 1f;
        while (Time.realtimeSinceStartup < endTime)
        {
            tempScale = 1f;
            if (endTime - Time.realtimeSinceStartup > outDuration)
            {
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + outDuration;
            }
            towards = (Time.realtimeSinceStartup - startTime) / outDuration * (a1Volume);
            a1.volume = Mathf.Clamp01((a1Volume - towards) * tempScale);
            yield return null;
        }

        a1.volume = 0;
        a1.Stop();
        a1.timeSamples = 0;
    }

    IEnumerator XFadeOutIn(float inDuration, float outDuration, float waitTime, float minVolume, AudioSource a1)
    {

        // Dips to minVolume, holds, then rises to maxSfxVolume without stopping the source at the
        // end.
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + outDuration;
        float a1Volume = a1.volume;
        float towards = 0;
        float tempScale = 1f;
        while (Time.realtimeSinceStartup < endTime)
        {
            tempScale = 1f;
            if (endTime - Time.realtimeSinceStartup > outDuration)
            {
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + outDuration;
            }
            towards = (Time.realtimeSinceStartup - startTime) / outDuration * (a1Volume);
            // The lower clamp holds the dip at minVolume. Example: start 1, minVolume 0.3,
            // outDuration 2; at 1 s the volume is 0.5, and at 1.6 s the raw 0.2 is held at 0.3.
            a1.volume = Mathf.Clamp((a1Volume - towards) * tempScale, minVolume, 1f);
            yield return null;
        }
        a1.volume = minVolume;
        // The wait uses scaled time, so a timeScale of 0 holds the dip until time runs again.
        yield return new WaitForSeconds(waitTime);
        startTime = Time.realtimeSinceStartup;
        endTime = startTime + inDuration;
        float startVolume = minVolume;
        float targetVolume = maxSfxVolume;
        tempScale = 1f;
        a1.volume = startVolume;
        if (!a1.isPlaying)
            a1.Play();
        towards = 0;
        while (Time.realtimeSinceStartup < endTime)
        {
            tempScale = 1f;
            if (endTime - Time.realtimeSinceStartup > inDuration)
            {
                startTime = Time.realtimeSinceStartup;
                endTime = startTime + inDuration;
            }
            towards = (Time.realtimeSinceStartup - startTime) / inDuration * (targetVolume - startVolume);

            // Unity's null check also catches a source destroyed during the fade.
            if (a1 != null)
            {
                a1.volume = Mathf.Clamp01((towards + startVolume) * tempScale);
            }
            yield return null;
        }

        if (a1 != null)
        {
            a1.volume = targetVolume;
        }
    }


    //輸出聲音名字，通過AudioName.ClassName.FileName 調用聲音名字
    private static void OutputAudioEnum(StringBuilder sb)
    {
        // Each folder's mp3 and wav files are sorted separately and listed under their usage;
        // Directory.GetFiles throws if a folder does not exist.
        Dictionary<AudioUsage, List<string>> filesByUsage = new Dictionary<AudioUsage, List<string>>();

        string[] pattern = { "*.mp3", "*.wav" };
        List<string> commonFiles = new List<string>();
        foreach (string j in pattern)
        {
            commonFiles.AddRange(Directory.GetFiles(commonPath, j));
        }
        commonFiles.Sort();
        filesByUsage.Add(AudioUsage.Common, commonFiles);

        List<string> inGameFiles = new List<string>();
        foreach (string j in pattern)
        {
            inGameFiles.AddRange(Directory.GetFiles(inGamePath, j));
        }
        inGameFiles.Sort();
        filesByUsage.Add(AudioUsage.InGameAudio, inGameFiles);

        List<string> mainMenuFiles = new List<string>();
        foreach (string j in pattern)
        {
            mainMenuFiles.AddRange(Directory.GetFiles(mainMenuPath, j));
        }
        mainMenuFiles.Sort();
        filesByUsage.Add(AudioUsage.MainMenuAudio, mainMenuFiles);

        sb.AppendLine("//Auto-generated code ");
        sb.AppendLine();
        sb.AppendLine("public class AudioName");
        sb.AppendLine("{");
        
        //使用場景
        foreach (var i in filesByUsage)
        {
            List<string> files = i.Value;
            int fileCount = files.Count;
            for (int j = 0; j < fileCount; j++)
            {
                string fileName = Path.GetFileNameWithoutExtension(files[j]);
                // Only the first letter is capitalised for the identifier. Example:
                // Common/jump.wav gives [AudioName(AudioUsage.Common)] public const string Jump =
                // "jump";.
                string constName = fileName.Substring(0, 1).ToUpper() + fileName.Substring(1);
                sb.AppendLine("\t[AudioName(AudioUsage." + i.Key.ToString() + ")]");
                sb.AppendLine("\tpublic const string " + constName + " = \"" + fileName + "\";");
            }
        }

        sb.AppendLine("}");

    }

    /// <summary>
    /// Public entry point that returns the generated class text.
    /// </summary>
    public static string OutputAudioEnum()
    {
        StringBuilder sb = new StringBuilder();
        OutputAudioEnum(sb);
        return sb.ToString();
    }
    //记录当前播放bgm和播放的时间
    public void StoreBgmState()
    {
        // Needs loopBgm with a clip and stores the clip's name, not the GameObject's, along with
        // the playback position in seconds.
        previousBgm = loopBgm.clip.name;
        bgmPlayTime = loopBgm.time;
    }

    //循環切換音樂，開場動畫控制
    public void FadeBgm(float duration, string dest)
    {
        // Three paths: start the first music with a fade-in, ignore a repeat of the current name,
        // or crossfade to a new entry. Unknown names are ignored.
        if (dest == null)
        {
            return;
        }
        //设置2s切回bgm的当中，不允许调用其他bgm，即进游戏后的2s内禁止操作
        if (pendingBgm)
        {
            return;
        }
        // 设置初始播放的音量
        if (!loopBgm)
        {
            List<MultipleAudioUnit> destAudioUnit = null;
            mutipleAudioDictionary.TryGetValue(dest, out destAudioUnit);
            if (destAudioUnit == null)
            {
                return;
            }
            loopBgm = destAudioUnit[0].audio;
            loopBgm.Play();
            loopBgm.mute = !soundSwitch;
            // The new music also sits in pendingBgm during XIn, so SetEffectSwitch skips it and
            // other FadeBgm calls wait for the callback.
            pendingBgm = loopBgm;
            StartCoroutine(XIn(duration, loopBgm, ()=> { pendingBgm = null; }));
            return;
        }

        //不和當前bgm重播
        if (loopBgm.name == dest)
        {
            return;
        }
        //查找目標bgm
        List<MultipleAudioUnit> destAudioUnitList = null;
        mutipleAudioDictionary.TryGetValue(dest, out destAudioUnitList);
        if (destAudioUnitList == null)
        {
            return;
        }
        // Until the XFade callback runs, the incoming source is pendingBgm and loopBgm still
        // points at the one fading out; the callback then swaps loopBgm and clears pendingBgm.
        pendingBgm = destAudioUnitList[0].audio;
        pendingBgm.mute = !soundSwitch;
        StartCoroutine(XFade(duration, loopBgm, destAudioUnitList[0].audio, () => { loopBgm = destAudioUnitList[0].audio; pendingBgm = null; }));
    }

    public void FadeOutBgm()
    {
        // loopBgm keeps referencing the stopped source, and XOut restores its volume to
        // maxSfxVolume.
        StartCoroutine(XOut(bgmFadeOutTime, loopBgm, null));
    }

    //淡入淡出
    public void FadeAudio(float duration, string source, string dest)
    {
        // Skipped while effects are off; it uses the first source under each name and passes no
        // callback, so loopBgm is untouched.
        if (isSoundMute)
            return;
        List<MultipleAudioUnit> sourceAudioUnit = null;
        List<MultipleAudioUnit> destAudioUnit = null;
        mutipleAudioDictionary.TryGetValue(source, out sourceAudioUnit);
        mutipleAudioDictionary.TryGetValue(dest, out destAudioUnit);
        if (sourceAudioUnit == null || destAudioUnit == null)
        {
            return;
        }
        StartCoroutine(XFade(duration
            , sourceAudioUnit[0].audio
            , destAudioUnit[0].audio
            , null));
    }
    // 渐入渐出
    public void FadeOutInAudio(float inDuration, float outDuration, float waitTime, float minVolume, string audioName)
    {
        // This path makes no mute check.
        List<MultipleAudioUnit> audioUnit = null;
        mutipleAudioDictionary.TryGetValue(audioName, out audioUnit);
        if (audioUnit == null)
        {
            return;
        }
		StartCoroutine(XFadeOutIn(inDuration,outDuration,waitTime,minVolume, audioUnit[0].audio));
    }

    //设置聲效
    void SetEffectSwitch(bool effectSwitch)
    {
        foreach(var v in mutipleAudioDictionary)
        {
            foreach( var j in v.Value)
            {
                if (loopBgm != null)
                {
                    // Music sources are matched by name and skipped, leaving their mute to the
                    // sound switch.
                    if (j.audioName == loopBgm.name)
                    {
                        continue;
                    }
                }
                if(pendingBgm != null)
                {
                    if (j.audioName == pendingBgm.name)
                    {
                        continue;
                    }
                }
                j.audio.mute = !effectSwitch;
            }
        }
        // Updated after the loop; most play methods return early while it is true.
        isSoundMute = !effectSwitch;
    }

    private void SetSoundSwitch(bool soundSwitch)
    {
        if(loopBgm != null)
        {
            loopBgm.mute = !soundSwitch;
        }
        if(pendingBgm != null)
        {
            pendingBgm.mute = !soundSwitch;
        }
    }

    //任何原因聲音被暫停 呼叫此API

    public void MuteAllAudio()
    {
        // Calls the private setters instead of the properties, so the saved prefs and bound switch
        // values stay as they were; this also sets isSoundMute, which blocks most play calls until
        // ResumeAllAudio.
        SetSoundSwitch(false);
        SetEffectSwitch(false);
    }

    public void ResumeAllAudio()
    {
        // Puts the sources back as the switches say.
        SetSoundSwitch(soundSwitch);
        SetEffectSwitch(effectSwitch);
    }

	/// <summary>
	/// Plays the first source unless effects are off or it is already playing.
	/// </summary>
	public void PlayAudioIgnorePause(string audioName)
	{
		if (isSoundMute) {
			return; 
		}

		if(mutipleAudioDictionary.ContainsKey(audioName)){
			var audioUnit = mutipleAudioDictionary[audioName][0];
			if (audioUnit.audio.isPlaying)
				return;
			audioUnit.audio.Play();
		}
	}

	//单例播放 多聲音控制
	public void PlayMultipleAudio(string audioName, object owner, bool play)
	{
		// Empty names are screened here before the two-argument overloads, which do not screen
		// null.
		if (string.IsNullOrEmpty (audioName)) {
			return; 
		}
        if (play)
            PlayMultipleAudio(audioName, owner);
        else
            StopMultipleAudio(audioName, owner);
	}

    public void PlaySingleAudio(string audioName)
    {
        if (string.IsNullOrEmpty(audioName))
        {
            return;
            
        }
        //不加这句会因有part暂停导致音效不被播放
        if (isSoundMute)
        {
            return;
        }
        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            MultipleAudioUnit unit = mutipleAudioDictionary[audioName][0];
            // The early return means isSoundMute is false here, so this clears any mute left on
            // the source.
            unit.audio.mute = isSoundMute;
            // Calling Play on a source that is already playing restarts it from the start.
            unit.audio.Play();
        }
    }

    public void PlaySingleLoopAudio(string audioName)
    {
        if (string.IsNullOrEmpty(audioName))
        {
            return;

        }
        //不加这句会因有part暂停导致音效不被播放
        if (isSoundMute)
        {
            return;
        }
        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            MultipleAudioUnit unit = mutipleAudioDictionary[audioName][0];
            // Already playing means nothing is done, so the loop is never restarted.
            if (unit.audio.isPlaying)
                return;

            unit.audio.mute = isSoundMute;
            // The loop flag stays set on this source until StopSingleLoopAudio clears it.
            unit.audio.loop = true;
            unit.audio.Play();
        }
    }

    public void StopSingleLoopAudio(string audioName)
    {
        if (string.IsNullOrEmpty(audioName))
        {
            return;

        }
        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            MultipleAudioUnit unit = mutipleAudioDictionary[audioName][0];
            if (!unit.audio.isPlaying)
                return;

            // Runs even while effects are off; clearing loop means later PlaySingleAudio calls on
            // this source play once.
            unit.audio.mute = isSoundMute;
            unit.audio.loop = false;
            unit.audio.Stop();
        }
    }

    public void InterruptPlaySingleAudio(string audioName)
    {
        if (string.IsNullOrEmpty(audioName))
        {
            return;

        }
        // There is no mute check here; the stop and play always restart the first source from the
        // beginning.
        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            MultipleAudioUnit unit = mutipleAudioDictionary[audioName][0];
            if (unit.audio.isPlaying)
                unit.audio.Stop();

            unit.audio.Play();
        }
    }

    //不允許單例播放一个音频
    public void PlayRandomPitchAudio(string audioName)
    {
        if (string.IsNullOrEmpty(audioName))
        {
            return;

        }
        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            MultipleAudioUnit unit = mutipleAudioDictionary[audioName][0];
            if (unit.audio.isPlaying)
                return;
            // Picks a pitch between 0.5 and 1.0 that stays on the source; only PlayMultipleAudio
            // resets pitch to 1, and only for the instance it plays.
            unit.audio.pitch = UnityEngine.Random.Range(0.5f, 1.0f);
            unit.audio.Play();
        }
    }

    //stop때렸을땐 正常停
    public void StopSingleAudio(string audioName)
    {
        if (string.IsNullOrEmpty(audioName))
        {
            return;

        }
        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            // Stops only the first source under the name; clones added by PlayMultipleAudio keep
            // playing.
            MultipleAudioUnit unit = mutipleAudioDictionary[audioName][0];
            unit.audio.Stop();
        }
    }

    public void PlayMultipleAudio(string audioName, object owner)
	{
		if (string.IsNullOrEmpty (audioName)) {
			return; 
		}
        if (isSoundMute)
        {
            return;
        }
        //非單例播放模式，可播放多個聲音
        if (mutipleAudioDictionary.ContainsKey (audioName)) {
			//重複沒播放的聲音直接播放
			List<MultipleAudioUnit> unitList = mutipleAudioDictionary[audioName];
			MultipleAudioUnit freeUnit = null;
			// freeUnit is overwritten on each idle match, so the last idle unit in the list is
			// used.
			foreach (MultipleAudioUnit unit in unitList) {
				if (unit.audio.isPlaying == false) {
					freeUnit = unit;
				} else {
					continue;
				}
			}
			if (freeUnit == null) {
				// Once the list holds maxAudioCount entries all playing, the request is dropped;
				// with 10 busy and a limit of 10, nothing plays.
				if (unitList.Count >= maxAudioCount) {
					return;
				}
				MultipleAudioUnit sourceUnit = unitList [0];
				GameObject newUnitObject = UnityEngine.Object.Instantiate (baseAudioPrefab);
				// The clone becomes a child of the first source's object and keeps the prefab's
				// local transform; only the clip is copied, and its other settings come from the
				// prefab.
				newUnitObject.transform.SetParent (sourceUnit.audio.transform, false);
				newUnitObject.name = audioName;
				var newUnit =new MultipleAudioUnit(){audioName = audioName, audio = newUnitObject.GetComponent<AudioSource>()};
				newUnit.audio.clip = sourceUnit.audio.clip;
				freeUnit = newUnit;
				mutipleAudioDictionary[audioName].Add(newUnit);
			}
			// Reusing a unit hands it to the new owner, so the previous owner can no longer stop
			// it.
			freeUnit.owner = owner;
			freeUnit.audio.pitch = 1f;
			freeUnit.audio.Play ();
		}
	}

    public void StopMultipleAudio(string audioName, object owner)
    {
        // Dictionary.ContainsKey throws on a null key. Units with the same owner reference are all
        // stopped, and a null owner matches every unit never claimed, such as those indexed in
        // Awake.
        if (mutipleAudioDictionary.ContainsKey(audioName))
        {
            List<MultipleAudioUnit> unitList = mutipleAudioDictionary[audioName];
            foreach (MultipleAudioUnit unit in unitList)
            {
                if (unit.owner == owner)
                {
                    unit.audio.Stop();
                }
            }
        }
    }
}
