// Stand-in for UnityEngine's Animation, AnimationState, AnimationClip, Animator and ParticleSystem: they "play" for their length in game time (headless).
using System.Collections.Generic;
using StandIn;

namespace UnityEngine
{
    /// <summary>A clip known by name and length (seconds); a blank clip lasts 0 s.</summary>
    public class AnimationClip : Object
    {
        [SerializeField] private float m_Length = 0f;

        internal float length { get { return m_Length; } }
    }

    public sealed class AnimationState
    {
        internal float length;
        internal float time;
        internal bool playing;

        public float speed { get; set; } = 1f;
    }

    /// <summary>Plays its clips by name, one at a time; a clip plays until its length has passed at the state's speed.</summary>
    public class Animation : Behaviour
    {
        [SerializeField] private AnimationClip clip = null;
        [SerializeField] private List<AnimationClip> clips = new List<AnimationClip>();
        private readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

        internal Animation()
        {
            Engine.Tickers.Add(this);
        }

        /// <summary>The state of the named clip, or null when the clip is unknown.</summary>
        public AnimationState this[string _name]
        {
            get
            {
                if (_name != null && !states.ContainsKey(_name))
                {
                    AnimationClip c = clips.Find(x => x != null && x.name == _name) ?? (clip != null && clip.name == _name ? clip : null);
                    if (c != null)
                    {
                        states[_name] = new AnimationState { length = c.length };
                    }
                }
                return _name != null && states.TryGetValue(_name, out AnimationState s) ? s : null;
            }
        }

        public bool isPlaying
        {
            get
            {
                foreach (AnimationState s in states.Values)
                {
                    if (s.playing)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>The clip is kept with the component's clips, so copies made by Instantiate play it too.</summary>
        public void AddClip(AnimationClip _clip, string _newName)
        {
            states[_newName] = new AnimationState { length = _clip.length };
            if (_clip.name == _newName && !clips.Contains(_clip))
            {
                clips.Add(_clip);
            }
        }

        public bool IsPlaying(string _name)
        {
            AnimationState s = this[_name];
            return s != null && s.playing;
        }

        /// <summary>Plays the default clip.</summary>
        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        /// <summary>Stops the others and plays the named clip from its start; an unknown name is reported and not played.</summary>
        public bool Play(string _name)
        {
            AnimationState target = this[_name];
            if (target == null)
            {
                Debug.LogWarning("The animation state " + _name + " could not be played because it couldn't be found!", this);
                return false;
            }
            foreach (AnimationState s in states.Values)
            {
                s.playing = false;
            }
            target.time = 0f;
            target.playing = true;
            return true;
        }

        internal void Tick(float _dt)
        {
            foreach (AnimationState s in states.Values)
            {
                if (s.playing)
                {
                    s.time += _dt * s.speed;
                    s.playing = s.time < s.length;
                }
            }
        }
    }

    /// <summary>No state machine runs here: triggers are accepted and have no effect.</summary>
    public class Animator : Behaviour
    {
        public float speed { get; set; } = 1f;

        public void SetTrigger(string _name)
        {
        }
    }

    /// <summary>Plays for its duration (game time, times playbackSpeed) each time its object becomes active, when playOnAwake is set.</summary>
    public class ParticleSystem : Component
    {
        [SerializeField] private float duration = 0f;
        [SerializeField] private bool playOnAwake = true;
        private float elapsed;
        private bool playing;
        private bool wasActive;

        internal ParticleSystem()
        {
            Engine.Tickers.Add(this);
        }

        public float playbackSpeed { get; set; } = 1f;

        public bool isPlaying { get { return playing; } }

        public bool IsAlive()
        {
            return playing;
        }

        public void Stop()
        {
            playing = false;
        }

        internal void Tick(float _dt, bool _active)
        {
            if (_active && !wasActive && playOnAwake)
            {
                playing = true;
                elapsed = 0f;
            }
            wasActive = _active;
            if (playing && _active)
            {
                elapsed += _dt * playbackSpeed;
                playing = elapsed < duration;
            }
        }
    }
}
