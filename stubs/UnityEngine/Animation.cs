// Stand-in for Unity's animation (no Unity on this machine): nothing moves on screen, but the Animator is a
// small state model. A controller is data (Resources/Animators/<name>.json: its states with clip length,
// loop flag and animation events, and the StateMachineBehaviours it carries). Play switches state at the
// animator's next update; a state that is not looping ends after its clip (a blank clip at once), sends
// OnStateExit and goes back to the first (default) state; animation events call the named method on the
// object's scripts. The legacy Animation plays a named clip for its length.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public sealed class AnimationEvent
    {
        public float time { get; set; }
        public string functionName { get; set; } = "";
        public string stringParameter { get; set; } = "";
    }

    public sealed class AnimationClip : Object
    {
        public float length { get; set; }
        public bool isLooping { get; set; }
        public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; internal set; }
    }

    public struct AnimatorStateInfo
    {
        internal AnimationClip m_clip;
        internal float m_time;

        public int shortNameHash { get; internal set; }
        public int fullPathHash { get { return Animator.StringToHash("Base Layer." + m_clip?.name); } }
        public float length { get { return m_clip?.length ?? 0f; } }
        /// <summary>
        /// For a looping state with a length, Update wraps the time, so normalizedTime stays below
        /// 1 in this stub, unlike Unity, where its integer part counts the loops completed.
        /// </summary>
        public float normalizedTime { get { return length > 0f ? m_time / length : 1f; } }
        public bool loop { get { return m_clip != null && m_clip.isLooping; } }

        public bool IsName(string name) { return Animator.StringToHash(name) == shortNameHash || Animator.StringToHash(name) == fullPathHash; }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class RuntimeAnimatorController : Object
    {
        internal Type[] m_behaviourTypes = new Type[0];

        /// <summary>One clip a state; the first is the default state.</summary>
        public AnimationClip[] animationClips { get; internal set; } = new AnimationClip[0];

        /// <summary>Reads a controller file: {"states":[{"name","length","loop","events":[{"time","function","string"}]}],"behaviours":["TypeName"]}.
        /// The first state is the default one; the behaviours sit on the other states.</summary>
        internal static RuntimeAnimatorController Parse(string name, string json)
        {
            JObject data = JObject.Parse(json);
            var controller = new RuntimeAnimatorController { name = name };
            controller.animationClips = (data["states"] ?? new JArray()).Select(s => new AnimationClip
            {
                name = (string)s["name"],
                length = (float?)s["length"] ?? 0f,
                isLooping = (bool?)s["loop"] ?? false,
                events = (s["events"] ?? new JArray()).Select(e => new AnimationEvent
                {
                    time = (float?)e["time"] ?? 0f,
                    functionName = (string)e["function"] ?? "",
                    stringParameter = (string)e["string"] ?? "",
                }).ToArray(),
            }).ToArray();
            controller.m_behaviourTypes = (data["behaviours"] ?? new JArray()).Select(b => FindType((string)b)).Where(t => t != null).ToArray();
            return controller;
        }

        private static Type FindType(string typeName)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
        }
    }

    public class Animator : Behaviour
    {
        internal static readonly List<Animator> s_all = new List<Animator>();
        [SerializeField] private RuntimeAnimatorController m_Controller;
        private StateMachineBehaviour[] m_behaviours;
        private AnimationClip m_state;
        private float m_time;
        private AnimationClip m_pending;
        private float m_pendingTime;
        private readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();

        public Animator() { s_all.Add(this); }

        internal void Release() { s_all.Remove(this); }

        public float speed { get; set; } = 1f;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                m_behaviours = null;
                m_state = value?.animationClips.FirstOrDefault();
                m_time = 0f;
            }
        }

        private StateMachineBehaviour[] Behaviours
        {
            get
            {
                if (m_behaviours == null)
                {
                    m_behaviours = m_Controller == null ? new StateMachineBehaviour[0]
                        : m_Controller.m_behaviourTypes.Select(t => (StateMachineBehaviour)ScriptableObject.CreateInstance(t)).ToArray();
                }
                return m_behaviours;
            }
        }

        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return (int)~crc;
        }

        private AnimationClip FindState(int hash)
        {
            return m_Controller?.animationClips.FirstOrDefault(c => StringToHash(c.name) == hash || StringToHash("Base Layer." + c.name) == hash);
        }

        public bool HasState(int layerIndex, int stateID) { return FindState(stateID) != null; }

        public void Play(string stateName) { Play(StringToHash(stateName), -1, float.NegativeInfinity); }

        public void Play(string stateName, int layer, float normalizedTime = float.NegativeInfinity) { Play(StringToHash(stateName), layer, normalizedTime); }

        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }

        /// <summary>
        /// The layer argument is ignored and the state is looked up in the one state list, unlike
        /// Unity, which searches the given layer (or any layer for -1).
        /// </summary>
        public void Play(int stateNameHash, int layer, float normalizedTime = float.NegativeInfinity)
        {
            AnimationClip state = FindState(stateNameHash);
            if (state == null)
            {
                Debug.LogWarning("Animator.GotoState: State could not be found");
                return;
            }
            m_pending = state;
            m_pendingTime = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime * state.length;
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour { return Behaviours.OfType<T>().FirstOrDefault(); }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour { return Behaviours.OfType<T>().ToArray(); }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { m_clip = m_state, m_time = m_time, shortNameHash = StringToHash(m_state?.name) };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            return m_state == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = m_state } };
        }

        /// <summary>
        /// Triggers and bools are only stored; nothing in this stub reads them, so they never cause
        /// a state change, unlike Unity, where the controller's transitions can act on them.
        /// </summary>
        public void SetTrigger(string name) { m_parameters[name] = true; }

        public void ResetTrigger(string name) { m_parameters.Remove(name); }

        public void SetBool(string name, bool value) { m_parameters[name] = value; }

        private void OnEnable()
        {
            m_state = m_Controller?.animationClips.FirstOrDefault();
            m_time = 0f;
            m_pending = null;
        }

        /// <summary>A disabled animator lets its behaviours go; it gets new ones when it is enabled again.</summary>
        private void OnDisable() { m_behaviours = null; }

        /// <summary>Applies a pending Play, then moves the state on; the frame loop calls it after Update.</summary>
        public void Update(float deltaTime)
        {
            if (m_pending != null)
            {
                AnimationClip next = m_pending;
                m_pending = null;
                Exit();
                m_state = next;
                m_time = m_pendingTime;
            }
            if (m_state == null || speed == 0f)
            {
                return;
            }
            float before = m_time;
            m_time += deltaTime * speed;
            foreach (AnimationEvent e in m_state.events.Where(e => e.time >= before && e.time < m_time))
            {
                Fire(e);
            }
            if (!m_state.isLooping && m_time >= m_state.length && (deltaTime > 0f || m_state.length <= 0f))
            {
                AnimationClip first = m_Controller.animationClips[0];
                if (m_state != first)
                {
                    Exit();
                    m_state = first;
                    m_time = 0f;
                }
                else
                {
                    m_time = m_state.length;
                }
            }
            else if (m_state.isLooping && m_state.length > 0f)
            {
                m_time = Mathf.Repeat(m_time, m_state.length);
            }
        }

        /// <summary>Sends OnStateExit for the state being left; the behaviours sit on the animation
        /// states, not on the first (default, idle) state.</summary>
        private void Exit()
        {
            if (m_state == null || m_state == m_Controller.animationClips[0])
            {
                return;
            }
            AnimatorStateInfo info = GetCurrentAnimatorStateInfo(0);
            foreach (StateMachineBehaviour behaviour in Behaviours)
            {
                try
                {
                    behaviour.OnStateExit(this, info, 0);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>An animation event calls the named method on every script of the object, as SendMessage does.</summary>
        private void Fire(AnimationEvent e)
        {
            foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = script.GetType().GetMethod(e.functionName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method == null)
                {
                    continue;
                }
                try
                {
                    method.Invoke(script, method.GetParameters().Length == 1 ? new object[] { e.stringParameter } : null);
                }
                catch (TargetInvocationException ex)
                {
                    Debug.LogException(ex.InnerException);
                }
            }
        }
    }

    /// <summary>The legacy animation component: Play runs a named clip for its length.</summary>
    public sealed class Animation : Behaviour
    {
        [SerializeField] private AnimationClip[] m_Animations = new AnimationClip[0];
        private float m_endTime = float.NegativeInfinity;

        public bool isPlaying { get { return Time.time < m_endTime; } }

        public void AddClip(AnimationClip clip, string newName)
        {
            clip.name = newName;
            m_Animations = m_Animations.Append(clip).ToArray();
        }

        public bool Play(string animation)
        {
            AnimationClip clip = m_Animations.FirstOrDefault(c => c.name == animation);
            if (clip == null)
            {
                return false;
            }
            m_endTime = Time.time + clip.length;
            return true;
        }
    }

    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    /// <summary>A curve through keys with Hermite tangents; empty evaluates to 0.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    float dt = b.time - a.time;
                    float t = dt > 0f ? (time - a.time) / dt : 1f;
                    float t2 = t * t, t3 = t2 * t;
                    return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * dt * a.outTangent + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * dt * b.inTangent;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
