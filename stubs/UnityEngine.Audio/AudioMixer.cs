// Stand-in for UnityEngine.Audio's AudioMixer (headless engine stand-in; no sound).
using System.Collections.Generic;

namespace UnityEngine.Audio
{
    /// <summary>A mixer asset: named groups and stored parameter values.</summary>
    public class AudioMixer : Object
    {
        /// <summary>Group names, filled by the asset loader.</summary>
        public List<string> groups = new List<string>();

        private List<AudioMixerGroup> groupObjects;
        private readonly Dictionary<string, float> values = new Dictionary<string, float>();

        /// <summary>Groups whose name contains <paramref name="_subPath"/>.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string _subPath)
        {
            if (groupObjects == null)
            {
                groupObjects = new List<AudioMixerGroup>();
                foreach (string groupName in groups)
                {
                    groupObjects.Add(new AudioMixerGroup { name = groupName });
                }
            }
            return groupObjects.FindAll(g => g.name.Contains(_subPath ?? "")).ToArray();
        }

        public bool SetFloat(string _name, float _value)
        {
            values[_name] = _value;
            return true;
        }
    }
}
