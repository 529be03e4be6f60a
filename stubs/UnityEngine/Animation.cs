// Stand-in for Unity's engine: Animator, Animation, AnimationState and AnimationClip hold what is set on them.
// Nothing is posed; an Animation only moves its playing states' time on, and a state that runs off either end
// stops and rewinds, as a clip that does not loop does.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationClip : Object
    {
        public float length = 1f;
    }

    public class AnimationState
    {
        public AnimationClip clip;
        public string name;
        public float speed = 1f;
        public float normalizedTime;
        public float normalizedSpeed { get { return speed / Mathf.Max(1e-6f, clip == null ? 1f : clip.length); } set { speed = value * (clip == null ? 1f : clip.length); } }
        public float time { get { return normalizedTime * (clip == null ? 1f : clip.length); } set { normalizedTime = value / Mathf.Max(1e-6f, clip == null ? 1f : clip.length); } }
        public bool enabled;
        public float weight;
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> states = new List<AnimationState>();
        public AnimationClip clip;
        public bool isPlaying { get { return states.Exists(s => s.enabled); } }
        public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }
        public IEnumerator GetEnumerator() { return states.GetEnumerator(); }
        public void AddClip(AnimationClip c, string newName) { states.Add(new AnimationState { clip = c, name = newName }); }
        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string name)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            foreach (AnimationState o in states) o.enabled = o == s;
            s.weight = 1f;
            return true;
        }
        public void Stop() { foreach (AnimationState s in states) { s.enabled = false; s.normalizedTime = 0f; } }
        /// <summary>
        /// Does nothing; Unity's Animation.Sample poses the object from the current states at once.
        /// </summary>
        public void Sample() { }
        void Update()
        {
            foreach (AnimationState st in states)
            {
                if (!st.enabled) continue;
                st.time += Time.deltaTime * st.speed;
                if (st.normalizedTime >= 1f || st.normalizedTime < 0f) { st.enabled = false; st.normalizedTime = 0f; }
            }
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public float speed = 1f;
        public string state;
        public float normalizedTime;
        /// <summary>
        /// Only stores the name and time and ignores the layer; in Unity the named state of the
        /// controller starts playing on that layer.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; this.normalizedTime = normalizedTime; }
        public void SetBool(string name, bool value) { parameters[name] = value; }
        public bool GetBool(string name) { return parameters.TryGetValue(name, out object v) && (bool)v; }
        public void SetFloat(string name, float value) { parameters[name] = value; }
        public float GetFloat(string name) { return parameters.TryGetValue(name, out object v) ? (float)v : 0f; }
    }
}
