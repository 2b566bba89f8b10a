/*
 * Plays the game's background music, sound effects and a character voice through Unity
 * AudioSources on one global manager object that survives scene loads. A mini-game scene can add a
 * second manager, whose sound table the global one falls back to. Static methods forward to the
 * global instance, most of them checking for null first and logging a warning. Effects either play
 * at once (PlayOneShot or a looping source) or go through ScheduleClip, which queues clips per
 * source and returns an observable that fires when the per-frame CheckFinish coroutine reports the
 * clip finished. The global manager's Awake must run before any mini-game manager's, because the
 * latter registers itself through Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using SmartLocalization;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class AudioManager : MonoBehaviour
{
	/// <summary>
	/// Values are assigned explicitly and are not in declaration order. Unity stores serialized
	/// enum fields as integers, so the sound entries in the inspector hold these numbers, and
	/// renumbering a member remaps them. A member after an explicit one takes the next number, so
	/// any insertion must be checked against numbers already in use.
	/// </summary>
	public enum eSound 
	{
		BACKGROUND_MAIN_THEME,				//0
		BACKGROUND_SECONDARY_THEME,			//1

		APPLAUSE_GOOD_TURN,					//2
		WAGONS_LEVEL_COMPLETE,				//3
		WAGONS_HELP_DIALOG_HERE,			//4
		WAGONS_HELP_DIALOG_NEED_HELP,		//5
		WAGONS_TUTORIAL,					//6
		WAGONS_TUTORIAL_START_COME_TRAIN = 12,	//12
		WAGONS_TUTORIAL_END_LEVEL_TRAIN_RIDE_AROUND,	//13
		WAGONS_CORRECT_TURN,//14
		WAGONS_WRONG_TURN,//15
		WAGONS_END_LEVEL_TRAIN_LEAVE,//16
		WAGONS_WIN,//17
		WAGONS_START_DRAG_HUMAN,//18
		WAGONS_DRAG_TRAIN,//19

		NUMBER = 8,								//8
		PUZZLE_VERSE,						//9
		PUZZLE_TUTORIAL,					//10
		PUZZLE_INTERACTIVE = 73,					//73
		PUZZLE_FALLING = 80,//80
		
		MEMORY_TURN = 20,						//20
		MEMORY_CORRECT_TURN,				//21
		MEMORY_WRONG_TURN,					//22
		MEMORY_WIN,							//23
		
		TELVAVEL_GOOD_MOVE_ANIMATION,		//24
		HINT,								//25
		BUTTON_CLICK_GAME_DIALOGS,			//26
		TELVAVEL_FLY_IN_WIN_DIALOG,		//27

		MENU_BUTTON_CLICK,					//28
		MENU_ICON_CLICK,					//29
		MENU_MINIGAME_SELECT_SCROLL_DRAG,	//30
		MENU_LEVEL_SELECT_SCROLL_DRAG,		//31
		MENU_WHEEL_SCROLL,					//32	
		MENU_WHEEL_BUTTON_SCROLL,			//33
		MENU_LEVEL_BUTTON_CLICK,			//34
		MENU_GET_STICKER,					//35
		MENU_WINDOW_OPEN,					//36
		MENU_WINDOW_CLOSE,					//37

		KITCHEN_OBJECT_NAME,				//38
		
		KITCHEN_OBJECT_WISH_NAME = 43,			//43
		KITCHEN_TUTORIAL,						//44
		KITCHEN_QUEST,							//45
		KITCHEN_INTERACTIVE = 72,				//72
		KITCHEN_CAT = 79,//79

		PROFESSIONS_TUTORIAL = 39,				//39
		PROFESSIONS_STORIES,				//40
		PROFESSIONS_ITEMS_WITH_PROFESSIONS,	//41
		PROFESSIONS_ITEMS,					//42
		PROFESSIONS_CORRECT = 61,				//61
		PROFESSIONS_WRONG,					//62
		PROFESSIONS_WIN,					//63
		PROFESSIONS_SELECT_ITEM,			//64
		PROFESSIONS_MOVE_ITEM,				//65

		SEARCH_VERSE = 11,						//11
		SEARCH_TUTORIAL = 46,					//46
		SEARCH_CLICK_ON_OBJECT = 71,				//71

		WEATHER_QUEST = 47,						//47
		WEATHER_TUTORIAL,					//48
		WEATHER_ON_THE_STREET,				//49
		WEATHER_INTERACTIVE = 74,				//74

		MEMORY_TUTORIAL = 50,				//50

		MAZE_TUTORIAL,						//51
		MAZE_SWAMP_WARNING,					//52
		MAZE_FOREST_WARNING,				//53
		MAZE_FOOTSTEPS = 66,					//66
		MAZE_WIN,							//67
		MAZE_TELVAVEL_FLY,					//68
		MAZE_INTRO,							//69
		MAZE_DANGER_CELL,					//70
		MAZE_WOLF_CELL = 78,						//78

		PROFESSIONAL_HELP_TUTORIAL = 54,			//54
		PROFESSIONAL_HELP_TAKE_ITEM,		//55
		PROFESSIONAL_HELP_PUT_ITEM,			//56
		PROFESSIONAL_HELP_WIN,				//57
		PROFESSIONAL_HELP_HELP,				//58
		PROFESSIONAL_HELP_CORRECT,			//59
		PROFESSIONAL_HELP_WRONG,			//60

		TELVAVEL_ASK_NEED_HELP = 75,				//75
		TELVAVEL_ASK_SKIP_TUTORIAL,		//76
		TELVAVEL_ASK_SKIP_SPEAK,			//77
	}

	/// <summary>
	/// GLOBAL creates the sources and becomes Instance. MINI_GAME only lends its sounds table to
	/// the global instance.
	/// </summary>
	public enum eType
	{
		GLOBAL,
		MINI_GAME,
	}
	
	[Serializable]
	public class SoundData 
	{
		public eSound sound;
		public List<AudioClip> clips;
		public float volumePercent=1;
	}
	[Serializable]
	public class ScheduledToSource
	{
		public List<AudioClip> Clips;
		public AudioSource Source;
	}

	/// <summary>
	/// Size of the effect pool created in Awake, from which GetFreeAudioSource picks.
	/// </summary>
	public const int NUM_SFX_AT_THE_SAME_TIME = 15;

	/// <summary>
	/// Set by both fade methods. While this tween is playing, UpdateMusicSourceVolume leaves the
	/// music volume alone.
	/// </summary>
	private DG.Tweening.Tweener _musicFading;
	
	private static AudioManager instance = null;

	private static bool isShuttingDown;
	/// <summary>
	/// Created only on the global instance; it stays null on mini-game managers.
	/// </summary>
	private List<AudioSource> audioSources;
	/// <summary>
	/// Set when a MINI_GAME manager awakes, searched by GetSoundData after the own table, and
	/// cleared by ClearReferences.
	/// </summary>
	private AudioManager minigameAudioManger;

	private AudioSource musicAudioSource;

	/// <summary>
	/// CheckFinish emits each clip here when it ends. ScheduleClip filters by clip reference, so
	/// every caller waiting on the same clip completes at its first finish.
	/// </summary>
	private UniRx.ISubject<AudioClip> _clipFinished = new Subject<AudioClip>();

	/// <summary>
	/// Clips started with Play by CheckFinish or by the cancel path. This lets CheckFinish tell a
	/// clip that ran out and reset its time to 0 from one not yet started.
	/// </summary>
	private List<AudioClip> _clippesStartedToPlay = new List<AudioClip>();
	/// <summary>
	/// Holds voice subscriptions from PlayZenriviaVoiceEmpty; Clear disposes them.
	/// </summary>
	private UniRx.CompositeDisposable _zenriviaVoice = new CompositeDisposable();
	private AudioSource telvavelVoiceSource;

	private UniRx.CompositeDisposable _playingClips = new CompositeDisposable();

	/// <summary>
	/// Shared by ScheduleClip, which adds on subscribe and removes on cancel, and by CheckFinish,
	/// which starts and retires queue heads.
	/// </summary>
	private List<ScheduledToSource> _scheduledClips = new List<ScheduledToSource>();

	/// <summary>
	/// Fire-and-forget subscriptions from PlaySound(string), cleared by StopAllSounds and
	/// ClearReferences.
	/// </summary>
	private UniRx.CompositeDisposable _subscriptions = new CompositeDisposable();

	public List<SoundData> sounds;
	public eType type;

	/// <summary>
	/// Factor from the volumePercent of the music entry currently set by PlayMusic.
	/// </summary>
	private float musicVolumePercent = 1f;
    /// <summary>
    /// Temporary factor from SetMusicVolumePercent; RestoreMusicVolume resets it to 1 on every
    /// scene load.
    /// </summary>
    private static float _musicPercent = 1f;
	public static float musicVolume = 1f;
	public static float sfxVolume = 1f;

	/// <summary>
	/// Logs an error and returns null until a GLOBAL manager has run Awake.
	/// </summary>
	public static AudioManager Instance
	{
		get
		{
			if( instance == null )
			{
				Debug.LogError("audio manager is null");
			}
			return instance;
		}
	}

	/// <summary>
	/// Product of the user setting, the track factor and the temporary factor; for example 0.8 *
	/// 0.5 * 0.5 = 0.2.
	/// </summary>
	private float CalculatedMusicVolume {
		get {
			return (musicVolume*musicVolumePercent) * _musicPercent;
		}
	}

	public static AudioClip GetClip(string key)
	{
		return LanguageManager.Instance.GetAudioClip(key);
	}

	/// <summary>
	/// numClip -1 picks a random clip, and an index past the end gives null.
	/// </summary>
	public static AudioClip GetClip(AudioManager.eSound soundType, int numClip = -1, ulong delay = 0)
	{
		if (Instance != null)
		{
			return Instance.GetClipInternal(soundType, numClip, delay);
		}
		Debug.LogWarning("GetClip when null");
		return null;
	}

	/// <summary>
	/// Returns -1 if no clip matches. Unlike most wrappers, it requires the global manager to
	/// exist.
	/// </summary>
	public static int GetSoundClipNumWithName(eSound soundType, string str)
	{
		return Instance.GetSoundClipNumWithNameInternal(soundType, str);
	}

	public static bool IsZenriviaVoice()
	{
		return Instance != null && Instance.IsZenriviaVoiceInstance();
	}

	public static bool IsSoundPlaying(AudioManager.eSound soundType)
	{
		return Instance != null && Instance.IsSoundPlayingInternal(soundType);
	}

	/// <summary>
	/// Pauses only the effect pool; the music and voice sources keep playing.
	/// </summary>
	public static void PauseAllSounds()
	{
		if (!Instance)
		{
			return;
		}

		foreach (var audioSource in Instance.audioSources)
		{
			audioSource.Pause();
		}
	}

	public static void PauseTelvavelVoice()
	{
		if (Instance != null)
		{
			Instance.PauseTelvavelVoiceInternal();
		}
		else
		{
			Debug.LogWarning("PauseTelvavelVoice when null");
		}
	}

	/// <summary>
	/// The returned observable is cold: nothing is queued until someone subscribes.
	/// </summary>
	public static IObservable<Unit> PlayClip(AudioClip clip, AudioSource source)
	{
		return Instance.ScheduleClip(clip,source);
	}

	public static void PlayOneShot(eSound soundType, int numClip = -1)
	{
		if (Instance != null)
		{
			Instance.PlayOneShotInternal(soundType, numClip);
		}
	}

	public static IObservable<Unit> PlayZenriviaVoice(string key)
	{
		if (Instance != null)
		{
			return Instance.PlayZenriviaVoiceInternal(key);
		}

		// With no instance, the result completes as soon as it is subscribed and logs a warning.
		return Observable.Empty<Unit>().DoOnSubscribe(()=>Debug.LogWarning("Instance is null in PlayZenriviaVoice"));
	}

	public static void PlayZenriviaVoiceEmpty(string key) {
		if (Instance != null) {
			Instance.PlayZenriviaVoiceEmptyInternal(key);
		}
	}

	public static void PlaySound(string key)
	{
		if (Instance != null)
		{
			Instance.PlaySoundInternal(key);
		}
		else
		{
			Debug.LogWarning("PlaySoundInternal is null");
		}
	}

	/// <summary>
	/// Returns the source used, so a caller can stop a looped sound. Returns null when the type has
	/// no entry or the index is out of range.
	/// </summary>
	public static AudioSource PlaySound(AudioManager.eSound soundType, int numClip = -1, bool loop = false)
	{
		if( Instance != null )
		{
			return Instance.PlaySoundInternal( soundType, numClip, loop );
		}
		return null;
	}

	public static IObservable<Unit> PlaySoundCancellable(AudioManager.eSound soundType)
	{
		if (Instance != null) {
			return Instance.PlaySoundCancellableInternal (soundType);
		}

		return Observable.Empty<Unit>().DoOnSubscribe(()=>Debug.LogWarning("PlaySoundCancellable when null"));
	}

	public static IObservable<Unit> PlaySoundCancellable(string key)
	{
		if (Instance != null) {
			return Instance.PlaySoundCancellableInternal (key);
		}

		return Observable.Empty<Unit>().DoOnSubscribe(()=>Debug.LogWarning("PlaySoundCancellable when null"));
	}

	public static void RestoreMusicVolume()
	{
		if (Instance != null)
		{
			Instance.RestoreMusicVolumeInternal();
		}
	}

	public static void ResumeAllSounds()
	{
		if (!Instance)
		{
			return;
		}

		foreach (var audioSource in Instance.audioSources)
		{
			audioSource.UnPause();
		}
	}

	public static void ResumeTelvavelVoice()
	{
		if (Instance != null)
		{
			Instance.ResumeTelvavelVoiceInternal();
		}
		else
		{
			Debug.LogWarning("ResumeZenriviaVoice when null");
		}
	}

	/// <summary>
	/// The static value is stored even when no instance exists yet.
	/// </summary>
	public static void SetMusicVolume(float newVolume)
	{
		musicVolume = newVolume;
		
		if (Instance != null) {
			Instance.UpdateMusicSourceVolume ();
		}
	}

	/// <summary>
	/// For example, 0.3 lowers the music to 30% of its level until the next scene load, when
	/// RestoreMusicVolume resets this factor to 1.
	/// </summary>
	public static void SetMusicVolumePercent(float percent)
	{
		_musicPercent = percent;

		if (Instance != null) {
			Instance.UpdateMusicSourceVolume ();
		} else {
			Debug.LogWarning ("SetMusicVolumePercent when null");
		}
	}

	/// <summary>
	/// Sets the whole pool and the voice source to a flat sfxVolume. Per-sound volumePercent is
	/// applied only when a one-shot or loop is started.
	/// </summary>
	public static void SetSfxVolume(float newVolume)
	{
		sfxVolume = newVolume;

		if (Instance)
		{
			foreach (var audioSource in Instance.audioSources)
			{
				audioSource.volume = sfxVolume;
			}

			Instance.telvavelVoiceSource.volume = sfxVolume;
		}
	}

	public static void StartMusicFadeIn(float duration)
	{
		if (Instance != null)
		{
			Instance.StartMusicFadeInInternal(duration);
		}
		else
		{
			Debug.LogWarning("StartMusicFadeInInternal when null");
		}
	}

	public static void StartMusicFadeOut(float duration)
	{
		if (Instance != null)
		{
			Instance.StartMusicFadeOutInternal(duration);
		}
		else
		{
			Debug.LogWarning("StartMusicFadeOutInternal when null");
		}
	}

	public static void StopAllSounds()
	{
		if (Instance != null)
		{
			Instance.StopAllSoundsInternal();
		}else
			Debug.LogWarning("StopAllSounds when null");
	}

	public static void StopTelvavelVoice()
	{
		if (Instance != null)
		{
			Instance.StopTelvavelVoiceInternal();
		}
		else
		{
			Debug.LogWarning("StopTelvavelVoiceInternal when null");
		}
	}

	public static void StopSound(AudioManager.eSound soundType)
	{
		if (Instance != null)
		{
			Instance.StopSoundInternal(soundType);
		}else
			Debug.LogWarning("Stop sound when instance is null");
	}

	/// <summary>
	/// A negative saved volume counts as unset and keeps the current static value, which defaults
	/// to 1.
	/// </summary>
	void Awake()
	{
		if (type == eType.GLOBAL)
		{
			DontDestroyOnLoad(gameObject);
			instance = this;

			var data = CoreData.Instance.GetPlayerData();
			musicVolume = data.musicVolume>=0?data.musicVolume:AudioManager.musicVolume;
			sfxVolume = data.sfxVolume>=0?data.sfxVolume:AudioManager.sfxVolume;

			// Music, voice and the effect pool are all AudioSources on this one GameObject.
			musicAudioSource = gameObject.AddComponent<AudioSource>();
			musicAudioSource.playOnAwake = false;
			telvavelVoiceSource = gameObject.AddComponent<AudioSource>();

			audioSources = new List<AudioSource>();
			for (int index = 0; index < NUM_SFX_AT_THE_SAME_TIME; index++)
			{
				audioSources.Add(gameObject.AddComponent<AudioSource>());
			}
			
			// Runs for as long as the object stays active; once the loop exits it is not
			// restarted.
			StartCoroutine(CheckFinish());

			SceneManager.sceneLoaded += OnSceneLoaded;
		}
		else
		{
			// Relies on the global manager having already run its Awake.
			AudioManager.Instance.minigameAudioManger = this;
		}
	}

	/// <summary>
	/// First queue for the source, or null when the source has none.
	/// </summary>
	private ScheduledToSource BySource(AudioSource source) {
		return _scheduledClips.FirstOrDefault (x => x.Source == source);
	}

	/// <summary>
	/// Runs every frame. It loops over a copy of _scheduledClips because entries are added and
	/// removed during the pass.
	/// </summary>
	private IEnumerator CheckFinish()
	{
		while (gameObject.activeSelf)
		{
			var clone = this._scheduledClips.ToList ();
			foreach (var scheduledClip in clone) {
				if (scheduledClip.Source == null || !scheduledClip.Clips.Any()) {
					continue;
				}
				var clip = scheduledClip.Clips.FirstOrDefault ();
				var audioSource = scheduledClip.Source;

				if (audioSource == null) {
					_scheduledClips.Remove(BySource(scheduledClip.Source));
					continue;
				}

				// The source is busy with some other clip, for example a looping sound or a
				// one-shot started by PlaySound. If that clip loops it will never free the source,
				// so this entry's clips are moved to another free source, and waiting callers get
				// the finish signal from there. The entry itself stays, emptied, so a cancel still
				// finds it.
				if (audioSource.clip != null && audioSource.clip != clip) {
					if (audioSource.loop) {
						var clips = scheduledClip.Clips;
						scheduledClip.Clips = new List<AudioClip> ();
						var source = GetFreeAudioSource();
						var schedulerClip = BySource (source);
						if (schedulerClip==null) {
							schedulerClip = new ScheduledToSource () { 
								Source = source,
								Clips = new List<AudioClip> ()
							};
							_scheduledClips.Add (schedulerClip);
						}
						schedulerClip.Clips.AddRange (clips);
					}
					continue;
				}

				// The source is idle, so the head clip starts at the flat sfxVolume, without the
				// sound's volumePercent.
				if (audioSource.clip == null)
				{
					audioSource.clip = clip;
					audioSource.loop = false;
					audioSource.volume = sfxVolume;
					_clippesStartedToPlay.Add(clip);
					audioSource.Play();
					continue;
				}

				// A clip counts as finished when its time reaches its length, or when it was
				// started and the source has stopped with time reset to 0. For a 2.0 s clip, time
				// 2.0 or a stopped source at 0 both count.
				if (audioSource.time >= clip.length || (!audioSource.isPlaying && audioSource.time == 0 && _clippesStartedToPlay.Contains(clip))) {
					// The clip is emitted before it leaves the queue; clearing source.clip lets
					// the next head start on the next frame.
					_clipFinished.OnNext (clip);
					scheduledClip.Clips.RemoveAt (0);
					_clippesStartedToPlay.Remove(clip);
					audioSource.clip = null;

					// An empty entry is dropped, so GetFreeAudioSource can pick the source again.
					if (!scheduledClip.Clips.Any ()) {
						_scheduledClips.Remove (scheduledClip);
					}
				}
			}

			yield return null;
		}

		yield return null;
	}

	private void ClearReferences()
	{
		// The clips this manager queued itself are cancelled first, so no queue keeps them for
		// the next frame to start again on the stopped sources.
		_subscriptions.Clear ();
		_zenriviaVoice.Clear ();

		if (audioSources != null)
		{
			foreach (var audioSource in audioSources)
			{
				if (audioSource)
				{
					audioSource.Stop();
					audioSource.clip = null;
				}
			}
		}

		if (telvavelVoiceSource)
		{
			telvavelVoiceSource.Stop();
			telvavelVoiceSource.clip = null;
		}

		minigameAudioManger = null;
	}

	/// <summary>
	/// Random.Range with int bounds excludes the upper bound, so indexes run from 0 to Count-1. An
	/// empty clip list throws on the index.
	/// </summary>
	private AudioClip GetClipInternal(eSound soundType, int numClip = -1, ulong delay = 0)
	{
		var soundData = GetSoundData(soundType);
		if (soundData == null )
		{
			return null;
		}

		if (numClip < 0)
		{
			return soundData.clips[UnityEngine.Random.Range(0, soundData.clips.Count)];
		}
		
		if (numClip < soundData.clips.Count)
		{
			return soundData.clips[numClip];
		}

		return null;
	}

	/// <summary>
	/// Picks a random pool source that has no queue and is either idle or has no clip set.
	/// PlayOneShot leaves clip unset, so a source busy only with one-shots still counts. If the
	/// pick comes back null, any pool source is used, and it may be busy.
	/// </summary>
	private AudioSource GetFreeAudioSource()
	{
		AudioSource audioSource = audioSources.Except(_scheduledClips.Select (x => x.Source)).Where (
			                          t => !t.isPlaying || t.clip == null).Random ();

		if (!audioSource)
		{
			audioSource = audioSources.Random();
		}

		return audioSource;
	}

	/// <summary>
	/// Matches the clip name ignoring case and returns the first match.
	/// </summary>
	private int GetSoundClipNumWithNameInternal(eSound soundType, string str) {
		var soundData = GetSoundData(soundType);
		if (soundData != null) {
			if (soundData.clips != null) {
				for (int i = 0; i < soundData.clips.Count; i++) {
					if (soundData.clips [i].name.Equals (str, StringComparison.OrdinalIgnoreCase)) {
						return i;
					}
				}
			}
		}

		Debug.LogWarning ("Audioclip with so name '" + str + "' is not found " + soundType);
		return -1;
	}

	/// <summary>
	/// Linear search of this manager's table first, then of the mini-game manager's table. On a
	/// mini-game manager the link is null, so the search ends there.
	/// </summary>
	private SoundData GetSoundData(eSound soundType)
	{
		foreach (var soundData in sounds)
		{
			if (soundData.sound == soundType)
			{
				return soundData;
			}
		}
		
		if (minigameAudioManger != null)
		{
			return minigameAudioManger.GetSoundData(soundType);
		}
		
		return null;
	}

	private bool IsZenriviaVoiceInstance()
	{
		return telvavelVoiceSource.isPlaying;
	}
	
	/// <summary>
	/// Only the pool sources' clip field is compared. Sounds started with PlayOneShot leave it
	/// unset, so they are not reported.
	/// </summary>
	private bool IsSoundPlayingInternal(eSound soundType)
	{
		var data = GetSoundData(soundType);
		return data != null && audioSources.Where(t => t && t.isPlaying).Any(t => data.clips.Any(t1 => t1 == t.clip));
	}

	void OnApplicationPause(bool paused)
	{
		isShuttingDown = paused;
	}

	/// <summary>
	/// Only the global instance completes _clipFinished, disposes its subscriptions and removes the
	/// scene handler.
	/// </summary>
	void OnDestroy()
	{
		isShuttingDown = true;

		if (instance != null && instance==this)
		{
			_clipFinished.OnCompleted ();
			_zenriviaVoice.Dispose ();
			_subscriptions.Dispose ();
			SceneManager.sceneLoaded -= OnSceneLoaded;
		}
	}
	
	void OnDisable()
	{
		if (this.type != eType.GLOBAL)
		{
			if (instance != null)
			{
				// When a mini-game manager is disabled, the global instance cancels the clips it
				// queued, stops all effect and voice sources and drops its link to it.
				instance.ClearReferences();
			}
		}
	}

	/// <summary>
	/// Restores the saved volumes, then looks for the mini-game whose scene name matches the active
	/// scene. The main menu gets clip 0 of the main theme; other mini-games get a random secondary
	/// theme. PlayMusic returns early when that clip is already playing, so music carries across
	/// scenes without restarting.
	/// </summary>
	private void OnSceneLoaded(Scene scene, LoadSceneMode loadSceneMode)
	{
		if (this.type == eType.GLOBAL && instance == this)
		{
			RestoreMusicVolume();
            
            foreach (CoreData.eMiniGame value in Enum.GetValues(typeof(CoreData.eMiniGame)))
            {
                if (value != CoreData.eMiniGame.NONE)
                {
                    var sceneName = CoreData.SceneNameForMiniGame(value);
                    if (sceneName == SceneManager.GetActiveScene().name)
                    {
                        switch (value)
                        {
	                        case CoreData.eMiniGame.MAIN_MENU:
		                        PlayMusic(AudioManager.eSound.BACKGROUND_MAIN_THEME, 0);
		                        break;
	                        default:
		                        PlayMusic(AudioManager.eSound.BACKGROUND_SECONDARY_THEME, -1);
		                        break;
                        }

                        return;
                    }
                }
            }

			//music is not loaded, load it
			if (SceneManager.GetActiveScene().name != "TransitionScene")
			{
				PlayMusic(AudioManager.eSound.BACKGROUND_MAIN_THEME, 0);
			}
		}
	}
	
	private void PauseTelvavelVoiceInternal()
	{
		if (telvavelVoiceSource != null)
		{
			telvavelVoiceSource.Pause();
		}
	}
	
	/// <summary>
	/// Searches only this manager's own table, never the mini-game fallback. ElementAtOrDefault
	/// turns an empty clip list into null, and PlayMusic then returns early.
	/// </summary>
	private void PlayMusic(AudioManager.eSound soundType, int numClip=-1)
	{
		var data = sounds.FirstOrDefault(x =>x.sound==soundType);
		if (data != null) 
		{
			AudioClip audio = null;
			if (numClip < 0)
			{
				audio = data.clips.ElementAtOrDefault(UnityEngine.Random.Range(0, data.clips.Count));
			}
			else if( numClip < data.clips.Count)
			{
				audio = data.clips [numClip];
			}

			if (audio == null)
			{
				return;
			}
			
			var source = musicAudioSource;
			if (source.isPlaying && source.clip == audio)
			{
				return;
			}

			if (source.clip != audio)
			{
				source.Pause();
			}

			source.loop = true;
			// The track factor is applied before the clip starts, unless a fade tween is running.
			musicVolumePercent = data.volumePercent;
			UpdateMusicSourceVolume ();
			source.clip = audio; 
			source.Play ();
		}
	}

	private void PlayOneShotInternal(eSound soundType, int numClip = -1)
	{
		var soundData = GetSoundData(soundType);
		if (soundData != null ) 
		{
			AudioSource audioSource = GetFreeAudioSource();
			
			if (!audioSource)
			{
				audioSource = audioSources.Random();
			}
			
			AudioClip clip = null;
			// For example, sfxVolume 0.8 and volumePercent 0.5 give 0.4.
			var volume = sfxVolume * soundData.volumePercent;

			if (numClip < 0)
			{
				clip = soundData.clips[UnityEngine.Random.Range(0, soundData.clips.Count)];
			}
			else if( numClip < soundData.clips.Count)
			{
				clip = soundData.clips [numClip];
			}

			if (clip == null)
			{
				return;
			}
			audioSource.PlayOneShot(clip, volume);
		}
	}

	/// <summary>
	/// Plays the localized clip at the chosen source's current volume, with no per-sound factor.
	/// </summary>
	public static void PlayOneShot(string key)
	{
		var clip = LanguageManager.Instance.GetAudioClip (key);
		AudioSource audioSource = Instance.GetFreeAudioSource();
		audioSource.PlayOneShot(clip);
	}

	/// <summary>
	/// Voice lines go through ScheduleClip on the single voice source, so successive lines queue
	/// one after another.
	/// </summary>
	private IObservable<Unit> PlayZenriviaVoice(AudioClip clip)
	{
		return PlayClip(clip, telvavelVoiceSource);
	}

	private void PlayZenriviaVoiceEmptyInternal(string key) {
		// The subscription is held in _zenriviaVoice, so StopTelvavelVoice can cancel it through
		// Clear, which triggers the cancel path in ScheduleClip.
		PlayZenriviaVoice(key).Subscribe().AddTo (_zenriviaVoice);
	}

	/// <summary>
	/// The clip is looked up on the main thread when the observable is subscribed. A missing clip
	/// gives an empty sequence delayed by one second.
	/// </summary>
	private IObservable<Unit> PlayZenriviaVoiceInternal(string key)
	{
		return Observable.Start (() => LanguageManager.Instance.GetAudioClip (key), Scheduler.MainThread).SelectMany (clip => {
			if (clip != null) {
				return PlayZenriviaVoice (clip);
			} else {
				Debug.LogWarningFormat("No clip for key: {0} in lang: {1}", key, LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
				return Observable.Empty<Unit> (Unit.Default).Delay (TimeSpan.FromSeconds (1));
			}
		});
	}

	/// <summary>
	/// The type must have an entry, or the lookup of its clips throws. CheckFinish later plays the
	/// clip at the flat sfxVolume.
	/// </summary>
	private IObservable<Unit> PlaySoundCancellableInternal(AudioManager.eSound soundType)
	{
		var soundData = GetSoundData (soundType);
		var clip = soundData.clips[UnityEngine.Random.Range (0, soundData.clips.Count)];
		if (clip) {
			AudioSource audioSource = GetFreeAudioSource ();
			return PlayClip (clip, audioSource);
		} else
			return Observable.Empty<Unit> (Unit.Default);
	}

	private IObservable<Unit> PlaySoundCancellableInternal(string key)
	{
		var clip = LanguageManager.Instance.GetAudioClip (key);
		if (clip) {
			AudioSource audioSource = GetFreeAudioSource ();
			return PlayClip (clip, audioSource);
		} else {
			Debug.LogWarningFormat("No clip for key: {0} in lang: {1}", key, LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
			return	Observable.Empty<Unit> (Unit.Default);
		}
	}

	private void PlaySoundInternal(string key)
	{
		var clip = LanguageManager.Instance.GetAudioClip (key);
		if (clip) {
			AudioSource audioSource = GetFreeAudioSource ();
			PlayClip (clip, audioSource).Subscribe().AddTo (_subscriptions);
		} else {
			Debug.LogWarningFormat("No clip for key: {0} in lang: {1}", key, LanguageManager.Instance.CurrentlyLoadedCulture.languageCode);
		}
	}

	/// <summary>
	/// The looped path sets the clip on the source, so StopSound and IsSoundPlaying can find it.
	/// The one-shot path leaves clip unset.
	/// </summary>
	private AudioSource PlaySoundInternal(AudioManager.eSound soundType, int numClip = -1, bool loop = false)
	{
		var soundData = GetSoundData(soundType);
		if (soundData != null ) 
		{
			AudioSource audioSource = GetFreeAudioSource();
			if (audioSource != null)
			{
				AudioClip clip = null;
				var volume = sfxVolume * soundData.volumePercent;

				if (numClip < 0)
				{
					clip = soundData.clips[UnityEngine.Random.Range(0, soundData.clips.Count)];
				}
				else if (numClip < soundData.clips.Count) 
				{
					clip = soundData.clips [numClip];
				}

				if (clip == null)
				{
					return null;
				}
				
				if (loop)
				{
					// A looping source keeps its clip, and CheckFinish moves clips queued on it to
					// another source.
					audioSource.volume = volume;
					audioSource.clip = clip;
					audioSource.loop = loop;
					audioSource.Play();
				}
				else
				{
					audioSource.PlayOneShot(clip, volume);
				}

				return audioSource;
			}
		}

		return null;
	}

	/// <summary>
	/// Rereads the saved volumes and drops the temporary music factor.
	/// </summary>
	private void RestoreMusicVolumeInternal()
	{
		var data = CoreData.Instance.GetPlayerData();
		musicVolume = data.musicVolume>=0?data.musicVolume:AudioManager.musicVolume;
		sfxVolume = data.sfxVolume>=0?data.sfxVolume:AudioManager.sfxVolume;
        _musicPercent = 1f;
		UpdateMusicSourceVolume();
	}

	private void ResumeTelvavelVoiceInternal()
	{
		if (telvavelVoiceSource != null)
		{
			telvavelVoiceSource.UnPause();
		}
	}

	/// <summary>
	/// On subscribe, the clip is appended to the source's queue unless the source already holds
	/// that clip. The result emits once when _clipFinished reports the clip. Because FirstOrDefault
	/// also emits on completion, waiters fire when OnDestroy completes the stream.
	/// </summary>
	private IObservable<Unit> ScheduleClip(AudioClip clip, AudioSource source) {
		if (source == null) {
			return Observable.Empty<Unit>();
		}
	
		return _clipFinished.FirstOrDefault(x=>x==clip).Select (_ => Unit.Default).DoOnSubscribe (() => {
			var scheduledClip = BySource(source);
			if (scheduledClip == null) {
				scheduledClip = new ScheduledToSource () {
					Source = source,
					Clips = new List<AudioClip> ()
				};

				_scheduledClips.Add (scheduledClip);
			}
			if (source.clip != clip) {
				scheduledClip.Clips.Add (clip);
			}
                
		}).DoOnCancel (() => {
			var clips = BySource(source).Clips;
			if(clips.Contains (clip)) {
				clips.Remove (clip);
			}
			if (source.clip == clip) {
				source.Stop ();
				source.clip = null;
			}
			// The next clip is started directly, so CheckFinish sees source.clip already equal to
			// the queue head and does not restart it; it is recorded as started, as CheckFinish
			// does, so its finish is seen.
			if (clips.Any ()) {
				var firstClip = clips.First ();
				source.clip = firstClip;
				source.volume = sfxVolume;
				_clippesStartedToPlay.Add(firstClip);
				source.Play ();
			}
		});
	}

	/// <summary>
	/// Tweens the music source's volume down to 0 over duration seconds.
	/// </summary>
	private void StartMusicFadeInInternal(float duration)
	{
		_musicFading = musicAudioSource.DOFade(0, duration);
	}

	/// <summary>
	/// Tweens the music volume up to the combined level, then calls UpdateMusicSourceVolume to
	/// reapply it.
	/// </summary>
	private void StartMusicFadeOutInternal(float duration)
	{
		_musicFading = musicAudioSource.DOFade (CalculatedMusicVolume, duration).OnComplete (this.UpdateMusicSourceVolume);
	}

	/// <summary>
	/// Music and voice are left alone. Clearing _subscriptions runs each cancel path, which may
	/// start the next clip still queued on that source by other subscribers.
	/// </summary>
	private void StopAllSoundsInternal()
	{
		foreach (var audioSource in audioSources)
		{
			audioSource.clip = null;
			audioSource.Stop();
		}

		_playingClips.Clear ();
		_subscriptions.Clear ();
	}
	
	/// <summary>
	/// Cancels only voice lines started with PlayZenriviaVoiceEmpty. Observables that callers
	/// subscribed to themselves keep running until disposed.
	/// </summary>
	private void StopTelvavelVoiceInternal()
	{
		_zenriviaVoice.Clear ();
	}

	/// <summary>
	/// Stops each pool source whose current clip belongs to the type. One-shots, which leave clip
	/// unset, keep playing.
	/// </summary>
	private void StopSoundInternal(AudioManager.eSound soundType)
	{
		var data = GetSoundData(soundType);
		if (data == null)
		{
			return;
		}
		
		for (int i = 0; i < audioSources.Count; i++)
		{
			if (audioSources [i] && audioSources [i].isPlaying)
			{
				for (int index = 0; index < data.clips.Count; index++)
				{
					if (data.clips[index] == audioSources[i].clip)
					{
						audioSources[i].Stop();
					}
				}
			}
		}
	}

	/// <summary>
	/// Skipped while a fade tween is playing, and when there is no music source, as on a mini-game
	/// manager.
	/// </summary>
	private void UpdateMusicSourceVolume()
	{
		if (_musicFading == null || !_musicFading.IsPlaying ()) {
			if (musicAudioSource != null) {
				musicAudioSource.volume = this.CalculatedMusicVolume ;
			}
		}
	}
}
