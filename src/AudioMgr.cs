using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays sounds and music from Resources/Sounds through two AudioSources, at the volumes of the
/// settings GameManager hands over through ApplySettings.
/// </summary>
public class AudioMgr : MonoBehaviour {
	private static AudioMgr instance;
	public static AudioMgr Instance {
		get {
			if (instance == null) {
				GameObject go = new GameObject("AudioMgr");
				instance = go.AddComponent<AudioMgr>();
				DontDestroyOnLoad(go);
			}
			return instance;
		}
	}

	/// <summary>
	/// Music fades in or out over this many seconds.
	/// </summary>
	private float FADE_TIME = 0.5f;

	private AudioSource soundSource;
	private AudioSource musicSource;
	private Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
	/// <summary>
	/// Share of the settings' music volume the music is fading towards; 0 stops it.
	/// </summary>
	private float musicLevel;
	private float musicTarget;
	private GameDataSettings settings = new GameDataSettings();

	void Awake() {
		soundSource = gameObject.AddComponent<AudioSource>();
		musicSource = gameObject.AddComponent<AudioSource>();
	}

	AudioClip getClip(string name) {
		AudioClip clip;
		if (!clips.TryGetValue(name, out clip)) {
			clip = Resources.Load<AudioClip>("Sounds/" + name);
			clips[name] = clip;
		}
		return clip;
	}

	float volume(bool on, int value) {
		return on ? (float)value / Constants.SETTINGS_AUDIO_MAX : 0;
	}

	/// <summary>
	/// aVolume scales the sounds volume of the settings; a positive delay plays it that many seconds
	/// later.
	/// </summary>
	public void PlaySound(string name, float aVolume = 1f, float delay = 0f) {
		if (delay > 0) {
			ThreadsafeTimer.Instance.Later(delay, (obj) => PlaySound(name, aVolume));
			return;
		}
		float v = volume(settings.sounds, settings.soundsValue) * aVolume;
		AudioClip clip = getClip(name);
		if (v > 0 && clip != null) {
			soundSource.PlayOneShot(clip, v);
		}
	}

	public void PlayMenu() {
		playMusic("music_menu", false, true, true);
	}

	/// <summary>
	/// restart plays the level music from its start even when it is already playing; fadeIn raises
	/// it gradually.
	/// </summary>
	public void PlayLevel(bool restart = false, bool fadeIn = true) {
		playMusic("music_level", restart, fadeIn, true);
	}

	/// <summary>
	/// A jingle ("win", "lose") played once in place of the music.
	/// </summary>
	public void PlayMusicSound(string name) {
		playMusic(name, true, false, false);
	}

	public void StopMusic(bool fade) {
		musicTarget = 0;
		if (!fade) {
			musicLevel = 0;
			musicSource.Stop();
		}
	}

	void playMusic(string name, bool restart, bool fadeIn, bool loop) {
		AudioClip clip = getClip(name);
		if (restart || !musicSource.isPlaying || musicSource.clip != clip) {
			musicSource.Stop();
			musicSource.clip = clip;
			musicSource.loop = loop;
			musicLevel = fadeIn ? 0 : 1;
			applyMusicVolume();
			musicSource.Play();
		}
		musicTarget = 1;
	}

	/// <summary>
	/// A change is printed, as nothing is heard here.
	/// </summary>
	public void ApplySettings(GameDataSettings settings) {
		if (!settings.IsEqual(this.settings)) {
			Debug.Log("AudioMgr: sounds " + (settings.sounds ? "on " : "off ") + settings.soundsValue + ", music " + (settings.music ? "on " : "off ") + settings.musicValue);
		}
		this.settings = settings.Copy();
		applyMusicVolume();
	}

	void applyMusicVolume() {
		musicSource.volume = volume(settings.music, settings.musicValue) * musicLevel;
	}

	void Update() {
		if (!musicSource.isPlaying) {
			return;
		}
		float step = Time.deltaTime / FADE_TIME;
		musicLevel = musicLevel < musicTarget ? Mathf.Min(musicTarget, musicLevel + step) : Mathf.Max(musicTarget, musicLevel - step);
		applyMusicVolume();
		if (musicLevel <= 0 && musicTarget <= 0) {
			musicSource.Stop();
		}
	}
}
