/*
 * Asset binding an Id to an AudioClip. AudioManager matches this Id when asked to play a track.
 */
using UnityEngine;

namespace aldetor.config
{
    [CreateAssetMenu(menuName = "AldeTor/Music Track")]
    public class MusicTrackConfig : ScriptableObject, HasUUID
    {
        [UUID]
        public string Id;
        public AudioClip Music;
        
        public string GetUUID(){
            return Id;
        }
    }
}
