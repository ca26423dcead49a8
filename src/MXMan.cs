using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Plays music and ambience, one channel (AudioSource) per clip, so tracks can be layered, faded,
/// crossfaded and kept in step across rooms.
/// </summary>
public class MXMan : MonoBehaviour {

	[SerializeField] private float defaultVolume = 0.8f;

	private static MXMan mxMan;
	private Dictionary<AudioClip, AudioSource> channels = new Dictionary<AudioClip, AudioSource>();
	private Dictionary<AudioSource, int> fadeIds = new Dictionary<AudioSource, int>(); // The newest fade on a channel wins
	private Dictionary<AudioSource, float> levels = new Dictionary<AudioSource, float>(); // Volume a channel fades in to
	private List<AudioSource> pausedChannels = new List<AudioSource>();
	private bool isMuted;

	public static MXMan Manager { get { return mxMan; } }
	public float DefaultVolume { get { return defaultVolume; } }
	public bool IsMuted { get { return isMuted; } }

	// Only the first instance lives on across scene loads, so music carries from room to room
	private void Awake() {
		if (mxMan == null) {
			mxMan = this;
			DontDestroyOnLoad(gameObject);
		} else if (mxMan != this) {
			Destroy(this);
		}
	}

	// The channel for a clip, made (silent and stopped) if the clip has none yet
	public AudioSource GetChannel(AudioClip clip) {
		AudioSource channel;
		if (!channels.TryGetValue(clip, out channel)) {
			channel = gameObject.AddComponent<AudioSource>();
			channel.clip = clip;
			channel.playOnAwake = false;
			channel.mute = isMuted;
			channel.volume = 0f;
			channels[clip] = channel;
			levels[channel] = defaultVolume;
		}
		return channel;
	}

	public bool IsPlayingClip(AudioClip clip) {
		return clip != null && channels.ContainsKey(clip) && channels[clip].isPlaying;
	}

	// Loads a clip into its channel without playing it; Play() starts every loaded channel together
	public void Load(AudioClip clip, bool Loop = false) { Load(clip, defaultVolume, Loop); }

	public void Load(AudioClip clip, float volume, bool Loop = false) {
		AudioSource channel = GetChannel(clip);
		channel.loop = Loop;
		SetVolume(channel, volume, true);
	}

	public void Play() {
		foreach (AudioSource channel in channels.Values) {
			if (!channel.isPlaying) {
				channel.Play();
			}
		}
	}

	public void Play(AudioClip clip, bool Loop = false) { Play(clip, GetLevel(clip), Loop, false); }

	// UpdateGlobalVolume makes the volume the one the channel later fades in to
	public void Play(AudioClip clip, float volume, bool Loop = false, bool UpdateGlobalVolume = false) {
		AudioSource channel = GetChannel(clip);
		channel.loop = Loop;
		SetVolume(channel, volume, UpdateGlobalVolume);
		channel.Play();
	}

	public void PlayScheduled(AudioClip clip, float dspTime, bool Loop = false) { PlayScheduled(clip, GetLevel(clip), dspTime, Loop); }

	public void PlayScheduled(AudioClip clip, float volume, float dspTime, bool Loop = false) {
		AudioSource channel = GetChannel(clip);
		channel.loop = Loop;
		SetVolume(channel, volume, true);
		channel.PlayScheduled(dspTime);
	}

	// Rewind puts the clip back to its start for the next play
	public void Stop(AudioClip clip, bool Rewind = false) {
		if (channels.ContainsKey(clip)) {
			CancelFade(channels[clip]);
			channels[clip].Stop();
			if (Rewind) {
				channels[clip].time = 0f;
			}
		}
	}

	public void Pause(AudioClip clip) {
		if (IsPlayingClip(clip)) {
			channels[clip].Pause();
			pausedChannels.Add(channels[clip]);
		}
	}

	// Pauses every playing channel, so only those resume on UnPause
	public void Pause() {
		foreach (AudioClip clip in channels.Keys) {
			Pause(clip);
		}
	}

	public void UnPause() {
		for (int i = 0; i < pausedChannels.Count; i++) {
			if (pausedChannels[i] != null) {
				pausedChannels[i].UnPause();
			}
		}
		pausedChannels.Clear();
	}

	public void Mute() { SetMute(true); }
	public void UnMute() { SetMute(false); }

	private void SetMute(bool mute) {
		isMuted = mute;
		foreach (AudioSource channel in channels.Values) {
			channel.mute = mute;
		}
	}

	public void EmptyChannel(AudioClip clip) {
		AudioSource channel;
		if (clip != null && channels.TryGetValue(clip, out channel)) {
			CancelFade(channel);
			channel.Stop();
			channels.Remove(clip);
			levels.Remove(channel);
			fadeIds.Remove(channel);
			pausedChannels.Remove(channel);
			Destroy(channel);
		}
	}

	public void EmptyChannel(AudioSource channel) {
		if (channel != null) {
			EmptyChannel(channel.clip);
		}
	}

	public void EmptyAllChannels() {
		foreach (AudioClip clip in new List<AudioClip>(channels.Keys)) {
			EmptyChannel(clip);
		}
	}

	public IEnumerator WaitForClipToFinish(AudioClip clip) {
		while (IsPlayingClip(clip)) {
			yield return null;
		}
	}

	// Fades a clip in to the volume it last played at (or the default), starting it if needed
	public IEnumerator FadeIn(AudioClip clip, float fadeTime, bool Loop = false) {
		yield return StartCoroutine(FadeIn(clip, GetLevel(clip), fadeTime, Loop));
	}

	public IEnumerator FadeIn(AudioClip clip, float volume, float fadeTime, bool Loop = false) {
		AudioSource channel = GetChannel(clip);
		channel.loop = Loop;
		levels[channel] = volume;
		if (!channel.isPlaying) {
			channel.volume = 0f;
			channel.Play();
		}
		yield return StartCoroutine(FadeChannel(channel, volume, fadeTime));
	}

	// Lowers a playing clip to a quieter volume
	public IEnumerator Duck(AudioClip clip, float volume, float fadeTime) {
		if (channels.ContainsKey(clip)) {
			yield return StartCoroutine(FadeChannel(channels[clip], volume, fadeTime));
		}
	}

	// Fades a clip to silence; Stop stops it afterwards and Empty also removes its channel
	public IEnumerator FadeOut(AudioClip clip, float fadeTime, bool Stop = false, bool Empty = false) {
		AudioSource channel;
		if (clip == null || !channels.TryGetValue(clip, out channel)) {
			yield break;
		}
		int fadeId = NextFadeId(channel);
		yield return StartCoroutine(FadeChannel(channel, 0f, fadeTime, fadeId));
		// A newer fade or play has taken over the channel
		if (!OwnsChannel(channel, fadeId)) {
			yield break;
		}
		if (Empty) {
			EmptyChannel(clip);
		} else if (Stop) {
			channel.Stop();
		}
	}

	// Fades every channel out
	public IEnumerator FadeOut(float fadeTime = 1f, bool Stop = true, bool Empty = false) {
		List<AudioClip> clips = new List<AudioClip>(channels.Keys);
		for (int i = 0; i < clips.Count; i++) {
			StartCoroutine(FadeOut(clips[i], fadeTime, Stop, Empty));
		}
		yield return new WaitForSeconds(fadeTime);
	}

	// Fades one clip out while the next fades in; the first keeps playing silently so it stays in step
	public IEnumerator CrossFade(AudioClip fromClip, AudioClip toClip, float volume = -1f, bool Loop = false, float FadeTime = 1f, bool UpdateGlobalVolume = false) {
		if (volume < 0f) {
			volume = GetLevel(toClip);
		}
		AudioSource toChannel = GetChannel(toClip);
		toChannel.loop = Loop;
		if (UpdateGlobalVolume) {
			levels[toChannel] = volume;
		}
		if (!toChannel.isPlaying) {
			toChannel.Play();
		}
		if (channels.ContainsKey(fromClip)) {
			StartCoroutine(FadeChannel(channels[fromClip], 0f, FadeTime));
		}
		yield return StartCoroutine(FadeChannel(toChannel, volume, FadeTime));
	}

	private float GetLevel(AudioClip clip) {
		return clip != null && channels.ContainsKey(clip) ? levels[channels[clip]] : defaultVolume;
	}

	private void SetVolume(AudioSource channel, float volume, bool keepLevel) {
		CancelFade(channel);
		channel.volume = volume;
		if (keepLevel) {
			levels[channel] = volume;
		}
	}

	private int NextFadeId(AudioSource channel) {
		int fadeId;
		fadeIds.TryGetValue(channel, out fadeId);
		fadeIds[channel] = fadeId + 1;
		return fadeId + 1;
	}

	private void CancelFade(AudioSource channel) { NextFadeId(channel); }

	private bool OwnsChannel(AudioSource channel, int fadeId) {
		int currentId;
		return channel != null && fadeIds.TryGetValue(channel, out currentId) && currentId == fadeId;
	}

	private IEnumerator FadeChannel(AudioSource channel, float volume, float fadeTime) {
		yield return StartCoroutine(FadeChannel(channel, volume, fadeTime, NextFadeId(channel)));
	}

	// Moves a channel's volume over time, until a newer fade takes the channel or it is emptied
	private IEnumerator FadeChannel(AudioSource channel, float volume, float fadeTime, int fadeId) {
		float startVolume = channel.volume;
		float elapsedTime = 0f;
		while (elapsedTime < fadeTime) {
			if (!OwnsChannel(channel, fadeId)) {
				yield break;
			}
			elapsedTime += Time.deltaTime;
			channel.volume = Mathf.Lerp(startVolume, volume, elapsedTime / fadeTime);
			yield return null;
		}
		if (OwnsChannel(channel, fadeId)) {
			channel.volume = volume;
		}
	}
}
