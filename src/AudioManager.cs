/*
 * Lazily created singleton that owns one AudioSource on a "BackgroundMusic" object, routes it into
 * the "MainMixer" resource, and plays looping tracks chosen by id from the MusicTrackConfig assets
 * under Resources/Config. The two volume properties store a linear value and, on every set, push
 * it to the matching mixer parameter converted by GameUtil.LinearToDb.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace aldetor {
	public class AudioManager {
		private static AudioManager instance = null;

		private AudioSource audioSourceComp = null;
		private AudioMixer mixerComp = null;
		private config.MusicTrackConfig[] backgroundMusicConfig = null;

		private float sfxVolume = 0.7f;
		public float SFXVolume {
			get{
				return sfxVolume;
			}
			set{
				sfxVolume = value;
				if(mixerComp != null) {
					mixerComp.SetFloat("SFXVolume", util.GameUtil.LinearToDb(sfxVolume) );
				}
			}
		}

		private float musicVolume = 0.7f;
		public float MusicVolume {
			get{
				return musicVolume;
			}
			set {
				musicVolume = value;
				if(mixerComp != null) {
					mixerComp.SetFloat("MusicVolume", util.GameUtil.LinearToDb(musicVolume) );
				}
			}
		}

		private AudioManager() {
			GameObject obj = new GameObject("BackgroundMusic");
			audioSourceComp = obj.AddComponent<AudioSource> ();
			// DontDestroyOnLoad keeps the source and its current track alive across scene loads,
			// so the cached singleton never refers to a destroyed component.
			GameObject.DontDestroyOnLoad(obj);

			mixerComp = Resources.Load<AudioMixer>("MainMixer");
			// Only the first group whose path matches "Music" is used; with no match the source
			// gets no mixer group and the MusicVolume parameter does not affect it.
			AudioMixerGroup[] mixers = mixerComp.FindMatchingGroups("Music");
			if(mixers.Length > 0) {
				audioSourceComp.outputAudioMixerGroup = mixers[0];
			}

			backgroundMusicConfig = Resources.LoadAll<config.MusicTrackConfig>("Config");
		}

		public static AudioManager Instance {
			get {
				if (instance == null) {
					instance = new AudioManager ();
				}
				return instance;
			}
		}

		public void PlayBackgroundMusic(string _id) {
			// With no configs loaded the call does nothing, and any track already playing
			// continues.
			if(backgroundMusicConfig != null && backgroundMusicConfig.Length > 0) {
				// Find Config for given id
				config.MusicTrackConfig trackConfig = null;
				// Linear search that takes the first config whose Id equals _id exactly.
				for(int i = 0; i < backgroundMusicConfig.Length; i++) {
					if(backgroundMusicConfig[i].Id == _id) {
						trackConfig = backgroundMusicConfig[i];
						break;
					}
				}
				// If no track for given id, play boss track
				if(trackConfig == null) {
					// With five or more loaded tracks this is index 4; with fewer it is the
					// last one.
					trackConfig = backgroundMusicConfig[System.Math.Min(backgroundMusicConfig.Length - 1, 4)];
				}

				audioSourceComp.clip = trackConfig.Music;
				audioSourceComp.loop = true;
				audioSourceComp.Play ();
			}
		}
	}
}
