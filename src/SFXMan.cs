using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Keeps the sound effect channels registered by props so they can be paused and muted together.
/// </summary>
public class SFXMan : MonoBehaviour {

	private static SFXMan sfxMan;
	private List<AudioSource> channels = new List<AudioSource>();
	private List<AudioSource> pausedChannels = new List<AudioSource>();
	private bool isMuted;

	public static SFXMan Manager { get { return sfxMan; } }
	public bool IsMuted { get { return isMuted; } }

	// Only the first instance lives on across scene loads; later copies remove themselves
	private void Awake() {
		if (sfxMan == null) {
			sfxMan = this;
			DontDestroyOnLoad(gameObject);
		} else if (sfxMan != this) {
			Destroy(this);
		}
	}

	public void RegisterChannel(AudioSource channel) {
		if (channel != null && !channels.Contains(channel)) {
			channels.Add(channel);
			channel.mute = isMuted;
		}
	}

	public void RemoveChannel(AudioSource channel) {
		channels.Remove(channel);
		pausedChannels.Remove(channel);
	}

	// Pauses the channels that are playing, so only those resume
	public void Pause() {
		RemoveDestroyedChannels();
		for (int i = 0; i < channels.Count; i++) {
			if (channels[i].isPlaying && !pausedChannels.Contains(channels[i])) {
				channels[i].Pause();
				pausedChannels.Add(channels[i]);
			}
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

	// Forgets the channels whose objects are gone
	private void RemoveDestroyedChannels() {
		for (int i = channels.Count - 1; i >= 0; i--) {
			if (channels[i] == null) {
				channels.RemoveAt(i);
			}
		}
	}

	public void Mute() { SetMute(true); }
	public void UnMute() { SetMute(false); }

	private void SetMute(bool mute) {
		isMuted = mute;
		RemoveDestroyedChannels();
		for (int i = 0; i < channels.Count; i++) {
			channels[i].mute = mute;
		}
	}
}
