/*
 * Maps buttons to music tracks and raises MusicChanged when one is picked, disabling the picked
 * track's button so only the others can be pressed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;

namespace aldetor.ui
{
	public class MusicTrackSelection : MonoBehaviour
	{
		[Serializable]
		public struct TrackEntry
		{
			public Button Button;
			public aldetor.config.MusicTrackConfig Music;
		}

		public List<TrackEntry> Config = new List<TrackEntry>();

		public event Action<aldetor.config.MusicTrackConfig> MusicChanged;

		private void Start()
		{
			// entry is declared inside the loop, so each lambda captures its own copy of that
			// iteration's struct.
			for (int i = 0; i < Config.Count; ++i) {

				TrackEntry entry = Config[i];

				entry.Button.onClick.AddListener(() => onButtonClicked(entry));
			}
		}

		public void SetCurrentTrack(string _id)
		{
			bool found = false;

			for (int i = 0; i < Config.Count; ++i) {
				Config[i].Button.interactable = Config[i].Music.Id != _id;

				if (Config[i].Music.Id == _id) {
					found = true;
				}
			}

			// An unknown id falls back to the first entry and raises MusicChanged for it.
			if (!found) {
				onButtonClicked(Config[0]);
			}
		}

		public void onButtonClicked(TrackEntry _entry)
		{
			for (int i = 0; i < Config.Count; ++i) {

				Config[i].Button.interactable = Config[i].Button != _entry.Button;
			}
			
			if (MusicChanged != null) {
				MusicChanged(_entry.Music);
			}
		}
		
		private void Update()
		{}
	}
}
