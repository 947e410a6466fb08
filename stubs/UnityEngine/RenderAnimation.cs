// Engine stand-in: legacy Animation, Animator, audio and particles hold their state; play time follows Time.time.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }

    public sealed class AnimationClip : Object
    {
        float len;
        public bool legacy;
        public WrapMode wrapMode;
        // Nothing is animated; curves only give the clip its length (the time of the last key).
        public float length { get { return len; } }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { if (curve != null && curve.length > 0) len = Mathf.Max(len, curve[curve.length - 1].time); }
        List<AnimationEvent> evs = new List<AnimationEvent>();
        public AnimationEvent[] events { get { return evs.ToArray(); } set { evs = new List<AnimationEvent>(value ?? new AnimationEvent[0]); } }
        public void AddEvent(AnimationEvent e) { evs.Add(e); }
    }

    // A message sent to the animated object when play passes its time (legacy Animation; sent once a frame after Update).
    public sealed class AnimationEvent
    {
        public float time, floatParameter;
        public int intParameter;
        public string functionName, stringParameter;
        public Object objectReferenceParameter;
        /// <summary>
        /// Only one argument is sent, chosen as the object, else the string, else the float;
        /// intParameter is never passed, whereas Unity picks the argument from the receiving
        /// method's parameter type.
        /// </summary>
        internal object Argument { get { return objectReferenceParameter != null ? objectReferenceParameter : stringParameter != null ? (object)stringParameter : floatParameter; } }
    }

    [Serializable]
    public sealed class AnimationState
    {
        internal float start, at, fired = -1; internal bool playing;
        public AnimationClip clip { get; internal set; }
        public string name { get; internal set; }
        public float speed = 1, weight = 1;
        public bool enabled { get { return playing; } set { if (value && !playing) { start = Time.time; playing = true; } else if (!value && playing) { at = time; playing = false; } } }
        public WrapMode wrapMode;
        public int layer;
        public float length { get { return clip != null ? clip.length : 0; } }
        float Raw { get { return playing ? at + (Time.time - start) * speed : at; } }
        public float time
        {
            get { float t = Raw; if (wrapMode == WrapMode.Loop && length > 0) return t % length; return wrapMode == WrapMode.ClampForever || wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong ? t : Mathf.Min(t, length); }
            set { at = value; start = Time.time; }
        }
        public float normalizedTime { get { return length > 0 ? time / length : 0; } set { time = value * length; } }
        // Once/Default clips stop by themselves at their end.
        internal bool IsPlaying { get { if (playing && wrapMode != WrapMode.Loop && wrapMode != WrapMode.PingPong && wrapMode != WrapMode.ClampForever && Raw >= length) { playing = false; at = 0; } return playing; } }
    }

    public sealed class Animation : Behaviour
    {
        public AnimationClip clip;
        public bool playAutomatically = true;
        public WrapMode wrapMode;
        List<AnimationState> states = new List<AnimationState>();

        AnimationState Find(string n) { if (clip != null && !states.Any(s => s.name == clip.name)) AddClip(clip, clip.name); return states.FirstOrDefault(s => s.name == n); }
        public AnimationState this[string name] { get { return Find(name); } }
        public bool isPlaying { get { return states.Any(s => s.IsPlaying); } }
        public bool IsPlaying(string name) { var s = Find(name); return s != null && s.IsPlaying; }
        public AnimationClip GetClip(string name) { var s = Find(name); return s != null ? s.clip : null; }
        public int GetClipCount() { Find(""); return states.Count; }
        public void AddClip(AnimationClip c, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState { clip = c, name = newName, wrapMode = c.wrapMode != WrapMode.Default ? c.wrapMode : wrapMode });
        }
        public bool Play() { return clip != null && Play(clip.name); }
        /// <summary>
        /// The mode is ignored, so the default clip always stops only the states on its own layer,
        /// even for PlayMode.StopAll.
        /// </summary>
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
        public bool Play(string name, PlayMode mode)
        {
            var s = Find(name); if (s == null) return false;
            foreach (var o in states) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) Halt(o);
            s.playing = true; s.at = 0; s.start = Time.time; s.weight = 1; s.fired = -1;
            return true;
        }
        internal static void FireEvents()
        {
            foreach (var a in Object.FindObjectsOfType<Animation>())
                foreach (var s in a.states.ToArray())
                {
                    if (!a.enabled || !s.playing || s.clip == null) continue;
                    float t = Mathf.Min(s.at + (Time.time - s.start) * s.speed, s.length);
                    foreach (var e in s.clip.events)
                        if (e.time > s.fired && e.time <= t) a.gameObject.SendMessage(e.functionName, e.Argument, SendMessageOptions.DontRequireReceiver);
                    s.fired = t;
                }
        }
        /// <summary>
        /// Neither CrossFade overload fades. Unity fades the named state in and the others out over
        /// fadeLength, but here the state starts at once at full weight and the same-layer states
        /// halt.
        /// </summary>
        public void CrossFade(string name) { Play(name); }
        public void CrossFade(string name, float fadeLength) { Play(name); }
        public void Blend(string name) { Blend(name, 1, 0.3f); }
        public void Blend(string name, float targetWeight) { Blend(name, targetWeight, 0.3f); }
        /// <summary>
        /// fadeLength is ignored, so the weight jumps to targetWeight at once, where Unity moves it
        /// there over fadeLength. Other states keep playing.
        /// </summary>
        public void Blend(string name, float targetWeight, float fadeLength) { var s = Find(name); if (s != null) { if (!s.IsPlaying) { s.at = 0; s.enabled = true; } s.weight = targetWeight; } }
        static void Halt(AnimationState s) { s.playing = false; s.at = 0; }
        public void Stop() { foreach (var s in states) Halt(s); }
        public void Stop(string name) { var s = Find(name); if (s != null) Halt(s); }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips = new AnimationClip[0];
    }

    public struct AnimatorStateInfo
    {
        internal string name; internal float time, len; internal bool looping;
        public bool IsName(string n) { return n == name || (n != null && name != null && n.EndsWith("." + name)); }
        public int fullPathHash { get { return Animator.StringToHash("Base Layer." + name); } }
        public int nameHash { get { return fullPathHash; } }
        public int shortNameHash { get { return Animator.StringToHash(name); } }
        public float normalizedTime { get { return len > 0 ? time / len : 0; } }
        public float length { get { return len; } }
        public bool loop { get { return looping; } }
    }

    // Parameters and the played state are kept; no state machine runs, so only Play changes the state.
    public class Animator : Behaviour
    {
        public RuntimeAnimatorController runtimeAnimatorController;
        public float speed = 1;
        [EngineState] Dictionary<string, object> prm;
        [EngineState] string state = "";
        [EngineState] float stateStart;
        Dictionary<string, object> P { get { return prm ?? (prm = new Dictionary<string, object>()); } }
        T Get<T>(string n) { object v; return P.TryGetValue(n, out v) && v is T ? (T)v : default(T); }

        public static int StringToHash(string name) { unchecked { int h = (int)2166136261; foreach (char c in name ?? "") h = (h ^ c) * 16777619; return h; } }
        public void SetBool(string n, bool v) { P[n] = v; }
        public bool GetBool(string n) { return Get<bool>(n); }
        public void SetFloat(string n, float v) { P[n] = v; }
        public float GetFloat(string n) { return Get<float>(n); }
        public void SetInteger(string n, int v) { P[n] = v; }
        public int GetInteger(string n) { return Get<int>(n); }
        /// <summary>
        /// Nothing consumes a trigger here, so it stays true until ResetTrigger, whereas Unity
        /// clears it when a transition uses it.
        /// </summary>
        public void SetTrigger(string n) { P[n] = true; }
        public void ResetTrigger(string n) { P.Remove(n); }
        public void Play(string stateName) { Play(stateName, -1, 0); }
        public void Play(string stateName, int layer) { Play(stateName, layer, 0); }
        /// <summary>
        /// layer is ignored, and normalizedTime is subtracted from Time.time as seconds rather than
        /// as a fraction of the state's length, as Unity treats it. For example, 0.5 starts the
        /// state half a second in, whatever the clip's length.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime) { state = stateName; stateStart = Time.time - normalizedTime; }
        public void CrossFade(string stateName, float duration) { Play(stateName); }
        public void Stop() { state = ""; }
        /// <summary>The state and parameters, for the player's scene view.</summary>
        public string Describe() { return "animator" + (state != "" ? " " + state : "") + string.Concat(P.Select(p => " " + p.Key + "=" + p.Value)); }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layer)
        {
            var clip = runtimeAnimatorController != null ? runtimeAnimatorController.animationClips.FirstOrDefault(c => c != null && c.name == state) : null;
            float len = clip != null && clip.length > 0 ? clip.length : 1;
            return new AnimatorStateInfo { name = state, time = (Time.time - stateStart) * speed, len = len, looping = clip != null && clip.wrapMode == WrapMode.Loop };
        }
    }

    public sealed class AudioClip : Object
    {
        int smp, freq = 44100, ch = 1;
        public float length { get { return (float)smp / freq; } }
        public int samples { get { return smp; } }
        public int frequency { get { return freq; } }
        public int channels { get { return ch; } }
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) { return new AudioClip { name = name, smp = lengthSamples, ch = channels, freq = Math.Max(1, frequency) }; }
    }

    public sealed class AudioListener : Behaviour
    {
        public static float volume = 1;
    }

    // Playback position follows Time.time times pitch; a clip that does not loop stops at its end.
    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1, pitch = 1;
        public bool loop, mute, playOnAwake = true;
        float start = -1, at, oneShotEnd = -1; bool paused;
        float Len { get { return clip != null ? clip.length : 0; } }
        float Raw { get { return start < 0 ? at : paused ? at : at + (Time.time - start) * pitch; } }
        public bool isPlaying
        {
            get
            {
                if (start >= 0 && !paused && !loop && Raw >= Len) { start = -1; at = 0; }
                return (start >= 0 && !paused) || Time.time < oneShotEnd;
            }
        }
        public float time
        {
            get { float t = Raw; return loop && Len > 0 ? t % Len : Mathf.Min(t, Len); }
            set { at = value; if (start >= 0) start = Time.time; }
        }
        public int timeSamples { get { return clip != null ? (int)(time * clip.frequency) : 0; } set { if (clip != null) time = (float)value / clip.frequency; } }
        public void Play() { if (clip == null) return; if (!paused) at = start >= 0 ? 0 : at; start = Time.time; paused = false; }
        public void Stop() { start = -1; at = 0; paused = false; }
        public void Pause() { if (start >= 0 && !paused) { at = Raw; paused = true; } }
        public void PlayOneShot(AudioClip c) { PlayOneShot(c, 1); }
        public void PlayOneShot(AudioClip c, float volumeScale) { if (c != null) oneShotEnd = Mathf.Max(oneShotEnd, Time.time + c.length); }
    }

    public sealed class ParticleSystem : Component
    {
        public struct EmissionModule
        {
            internal ParticleSystem ps;
            public bool enabled { get { return ps.emit; } set { ps.emit = value; } }
            public float rate { get { return ps.emissionRate; } set { ps.emissionRate = value; } }
        }
        public struct MainModule
        {
            internal ParticleSystem ps;
            public float duration { get { return ps.duration; } set { ps.duration = value; } }
            public bool loop { get { return ps.loop; } set { ps.loop = value; } }
            public float startLifetime { get { return ps.startLifetime; } set { ps.startLifetime = value; } }
            public Color startColor { get { return ps.startColor; } set { ps.startColor = value; } }
            public float startSize { get { return ps.startSize; } set { ps.startSize = value; } }
            public float startSpeed { get { return ps.startSpeed; } set { ps.startSpeed = value; } }
        }
        internal bool emit = true;
        public float duration = 5, startLifetime = 5, startSize = 1, startSpeed = 5, emissionRate = 10;
        public Color startColor = Color.white;
        public bool loop = true, playOnAwake = true;
        float start = -1, pausedAt = -1;
        public EmissionModule emission { get { return new EmissionModule { ps = this }; } }
        public MainModule main { get { return new MainModule { ps = this }; } }
        public bool enableEmission { get { return emit; } set { emit = value; } }
        // Playing from Play until duration (plus the last particles' lifetime) has passed, unless looping.
        public bool isPlaying { get { return start >= 0 && pausedAt < 0 && (loop || Time.time - start < duration + startLifetime); } }
        public void Play() { if (pausedAt >= 0) start += Time.time - pausedAt; else if (!isPlaying) start = Time.time; pausedAt = -1; }
        public void Stop() { start = -1; pausedAt = -1; }
        public void Pause() { if (isPlaying) pausedAt = Time.time; }
        /// <summary>
        /// Adds nothing. Unity emits count particles at once, but here no particles exist and
        /// isPlaying is unaffected.
        /// </summary>
        public void Emit(int count) { }
    }
}
