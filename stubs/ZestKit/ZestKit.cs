// Stand-in for Prime31 ZestKit (tween library): a small replacement written from the game's callers; not the library's code.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Prime31.ZestKit
{
    /// <summary>
    /// The easing functions a tween or EaseHelper.ease can use. Linear is the default value.
    /// </summary>
    public enum EaseType
    {
        Linear,
        SineIn,
        SineOut,
        SineInOut,
        QuadIn,
        QuadOut,
        QuadInOut,
        CubicIn,
        CubicOut,
        CubicInOut,
        ExpoIn,
        ExpoOut,
        ExpoInOut,
        BackIn,
        BackOut,
        BackInOut,
    }

    /// <summary>
    /// Easing formulas: maps elapsed time t in [0, duration] to progress, 0 at the start and 1 at the end
    /// (Back overshoots in between).
    /// </summary>
    public static class EaseHelper
    {
        private const float k_backOvershoot = 1.70158f;

        /// <summary>
        /// Returns the eased progress for time t of a tween lasting duration.
        /// </summary>
        public static float ease(EaseType easeType, float t, float duration)
        {
            if (duration <= 0f || t >= duration)
            {
                return 1f;
            }
            if (t <= 0f)
            {
                return 0f;
            }

            float p = t / duration;
            switch (easeType)
            {
                case EaseType.SineIn:
                    return 1f - (float)Math.Cos(p * Math.PI * 0.5);
                case EaseType.SineOut:
                    return (float)Math.Sin(p * Math.PI * 0.5);
                case EaseType.SineInOut:
                    return 0.5f * (1f - (float)Math.Cos(p * Math.PI));

                case EaseType.QuadIn:
                    return p * p;
                case EaseType.QuadOut:
                    return 1f - (1f - p) * (1f - p);
                case EaseType.QuadInOut:
                    return p < 0.5f ? 2f * p * p : 1f - 2f * (1f - p) * (1f - p);

                case EaseType.CubicIn:
                    return p * p * p;
                case EaseType.CubicOut:
                    return 1f - (1f - p) * (1f - p) * (1f - p);
                case EaseType.CubicInOut:
                    return p < 0.5f ? 4f * p * p * p : 1f - 4f * (1f - p) * (1f - p) * (1f - p);

                case EaseType.ExpoIn:
                    return (float)Math.Pow(2.0, 10.0 * (p - 1.0));
                case EaseType.ExpoOut:
                    return 1f - (float)Math.Pow(2.0, -10.0 * p);
                case EaseType.ExpoInOut:
                    return p < 0.5f
                        ? 0.5f * (float)Math.Pow(2.0, 20.0 * p - 10.0)
                        : 1f - 0.5f * (float)Math.Pow(2.0, -20.0 * p + 10.0);

                case EaseType.BackIn:
                    return BackIn(p);
                case EaseType.BackOut:
                    return 1f - BackIn(1f - p);
                case EaseType.BackInOut:
                    return p < 0.5f ? 0.5f * BackIn(2f * p) : 1f - 0.5f * BackIn(2f - 2f * p);

                default:
                    return p;
            }
        }

        private static float BackIn(float p)
        {
            return p * p * ((k_backOvershoot + 1f) * p - k_backOvershoot);
        }
    }

    /// <summary>
    /// Something that can be started and polled. start() returns the tween itself.
    /// </summary>
    public interface ITweenable
    {
        /// <summary>
        /// Starts (or restarts) the tween; it is ticked each frame by game time until done.
        /// </summary>
        ITweenable start();

        /// <summary>
        /// True from start() until the tween has finished or been stopped.
        /// </summary>
        bool isRunning();
    }

    /// <summary>
    /// A tween of a value of type T, configured by chained calls before start().
    /// </summary>
    public interface ITween<T> : ITweenable where T : struct
    {
        /// <summary>
        /// The value the tween starts from; without it, the target's value at start() is used.
        /// </summary>
        ITween<T> setFrom(T from);

        /// <summary>
        /// The easing function (Linear by default).
        /// </summary>
        ITween<T> setEaseType(EaseType easeType);

        /// <summary>
        /// Called once when the tween reaches its end (not when its target was destroyed).
        /// </summary>
        ITween<T> setCompletionHandler(Action<ITween<T>> completionHandler);

        /// <summary>
        /// Progress is taken from the curve (evaluated on 0..1 of the duration) instead of the ease type.
        /// </summary>
        ITween<T> setAnimationCurve(AnimationCurve animationCurve);
    }

    /// <summary>
    /// A tween that reads and writes its value through delegates. When it has a target object and that object
    /// is destroyed, the tween stops quietly. A zero duration completes on the next tick.
    /// </summary>
    public class Tween<T> : ITween<T> where T : struct
    {
        private readonly UnityEngine.Object m_target;
        private readonly bool m_hasTarget;
        private readonly Func<T> m_getter;
        private readonly Action<T> m_setter;
        private readonly Func<T, T, float, T> m_lerp;
        private readonly T m_to;
        private readonly float m_duration;
        private T m_from;
        private bool m_hasFrom;
        private EaseType m_easeType = EaseType.Linear;
        private AnimationCurve m_animationCurve;
        private Action<ITween<T>> m_completionHandler;
        private float m_elapsed;
        private bool m_isRunning;

        /// <summary>
        /// Creates a tween from the getter's value (or setFrom) to 'to' over duration seconds of game time.
        /// lerp(from, to, p) must not clamp p, so overshooting eases work. target may be null for a tween
        /// that belongs to no object.
        /// </summary>
        public Tween(UnityEngine.Object target, Func<T> getter, Action<T> setter, Func<T, T, float, T> lerp, T to, float duration)
        {
            m_target = target;
            m_hasTarget = !ReferenceEquals(target, null);
            m_getter = getter;
            m_setter = setter;
            m_lerp = lerp;
            m_to = to;
            m_duration = duration;
        }

        /// <inheritdoc/>
        public ITween<T> setFrom(T from)
        {
            m_from = from;
            m_hasFrom = true;
            return this;
        }

        /// <inheritdoc/>
        public ITween<T> setEaseType(EaseType easeType)
        {
            m_easeType = easeType;
            return this;
        }

        /// <inheritdoc/>
        public ITween<T> setCompletionHandler(Action<ITween<T>> completionHandler)
        {
            m_completionHandler = completionHandler;
            return this;
        }

        /// <inheritdoc/>
        public ITween<T> setAnimationCurve(AnimationCurve animationCurve)
        {
            m_animationCurve = animationCurve;
            return this;
        }

        /// <inheritdoc/>
        public ITweenable start()
        {
            if (TargetDestroyed)
            {
                m_isRunning = false;
                return this;
            }

            if (!m_hasFrom)
            {
                m_from = m_getter();
                m_hasFrom = true;
            }
            m_elapsed = 0f;
            m_setter(m_from);

            if (!m_isRunning)
            {
                m_isRunning = true;
                ZestKit.instance.AddTween(this);
            }
            return this;
        }

        /// <inheritdoc/>
        public bool isRunning()
        {
            return m_isRunning;
        }

        private bool TargetDestroyed
        {
            get { return m_hasTarget && m_target == null; }
        }

        /// <summary>
        /// Advances the tween by dt seconds; returns true when it is finished and should be dropped.
        /// </summary>
        internal bool Tick(float dt)
        {
            if (!m_isRunning)
            {
                return true;
            }
            if (TargetDestroyed)
            {
                m_isRunning = false;
                return true;
            }

            m_elapsed += dt;
            bool done = m_elapsed >= m_duration;
            float time = done ? m_duration : m_elapsed;

            float progress;
            if (m_animationCurve != null)
            {
                progress = m_animationCurve.Evaluate(m_duration > 0f ? time / m_duration : 1f);
            }
            else
            {
                progress = EaseHelper.ease(m_easeType, time, m_duration);
            }
            m_setter(m_lerp(m_from, m_to, progress));

            if (done)
            {
                m_isRunning = false;
                if (m_completionHandler != null)
                {
                    m_completionHandler(this);
                }
            }
            return done;
        }
    }

    /// <summary>
    /// A float tween driven through a getter and a setter, for game code that tweens a value of its own
    /// (for example an alpha kept in a batch). Pass the owning object as target so the tween stops with it.
    /// </summary>
    public class FloatTween : Tween<float>
    {
        /// <summary>
        /// Tweens the value read by getter to 'to' over duration seconds, writing it with setter.
        /// </summary>
        public FloatTween(Func<float> getter, Action<float> setter, float to, float duration, UnityEngine.Object target = null)
            : base(target, getter, setter, ZestKitLerp.LerpFloat, to, duration)
        {
        }
    }

    /// <summary>
    /// Unclamped interpolation for the value types the tweens use.
    /// </summary>
    internal static class ZestKitLerp
    {
        public static float LerpFloat(float a, float b, float t)
        {
            return a + (b - a) * t;
        }

        public static Vector2 LerpVector2(Vector2 a, Vector2 b, float t)
        {
            return new Vector2(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t);
        }

        public static Vector3 LerpVector3(Vector3 a, Vector3 b, float t)
        {
            return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
        }

        public static Color LerpColor(Color a, Color b, float t)
        {
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }
    }

    /// <summary>
    /// The tween runner: a hidden object kept across scene loads whose Update ticks every running tween by
    /// Time.deltaTime. It is created on first use and again if it was destroyed.
    /// </summary>
    public class ZestKit : MonoBehaviour
    {
        /// <summary>Accepted for the game's settings; this stand-in does not cache tweens.</summary>
        public static bool cacheColorTweens;

        /// <summary>Accepted for the game's settings; this stand-in does not cache tweens.</summary>
        public static bool cacheFloatTweens;

        private static ZestKit s_instance;

        private readonly List<ITweenTicker> m_tweens = new List<ITweenTicker>();
        private readonly List<ITweenTicker> m_ticking = new List<ITweenTicker>();

        /// <summary>
        /// The runner, created on first use.
        /// </summary>
        public static ZestKit instance
        {
            get
            {
                if (s_instance == null)
                {
                    GameObject go = new GameObject("ZestKit");
                    DontDestroyOnLoad(go);
                    s_instance = go.AddComponent<ZestKit>();
                }
                return s_instance;
            }
        }

        internal void AddTween<T>(Tween<T> tween) where T : struct
        {
            m_tweens.Add(new TweenTicker<T>(tween));
        }

        private void Update()
        {
            // Completion handlers may start new tweens; those are ticked from the next frame.
            float dt = Time.deltaTime;
            m_ticking.Clear();
            m_ticking.AddRange(m_tweens);
            for (int i = 0; i < m_ticking.Count; ++i)
            {
                ITweenTicker ticker = m_ticking[i];
                if (ticker.Tick(dt))
                {
                    m_tweens.Remove(ticker);
                }
            }
            m_ticking.Clear();
        }

        private interface ITweenTicker
        {
            bool Tick(float dt);
        }

        private sealed class TweenTicker<T> : ITweenTicker where T : struct
        {
            private readonly Tween<T> m_tween;

            public TweenTicker(Tween<T> tween)
            {
                m_tween = tween;
            }

            public bool Tick(float dt)
            {
                return m_tween.Tick(dt);
            }
        }
    }
}

/// <summary>
/// The ZK tween extension methods on Unity components. Declared in the global namespace so they are reachable
/// with or without <c>using Prime31.ZestKit;</c> (some game files call them without it).
/// </summary>
public static class ZestKitExtensions
{
    /// <summary>Tweens CanvasGroup.alpha.</summary>
    public static Prime31.ZestKit.ITween<float> ZKalphaTo(this CanvasGroup self, float to, float duration = 0.3f)
    {
        return new Prime31.ZestKit.Tween<float>(self, () => self.alpha, v => self.alpha = v,
            Prime31.ZestKit.ZestKitLerp.LerpFloat, to, duration);
    }

    /// <summary>Tweens the alpha of the Image's colour.</summary>
    public static Prime31.ZestKit.ITween<float> ZKalphaTo(this Image self, float to, float duration = 0.3f)
    {
        return AlphaTween(self, () => self.color, c => self.color = c, to, duration);
    }

    /// <summary>Tweens the alpha of the SpriteRenderer's colour.</summary>
    public static Prime31.ZestKit.ITween<float> ZKalphaTo(this SpriteRenderer self, float to, float duration = 0.3f)
    {
        return AlphaTween(self, () => self.color, c => self.color = c, to, duration);
    }

    /// <summary>Tweens the alpha of the Text's colour.</summary>
    public static Prime31.ZestKit.ITween<float> ZKalphaTo(this Text self, float to, float duration = 0.3f)
    {
        return AlphaTween(self, () => self.color, c => self.color = c, to, duration);
    }

    /// <summary>Tweens Image.color.</summary>
    public static Prime31.ZestKit.ITween<Color> ZKcolorTo(this Image self, Color to, float duration = 0.3f)
    {
        return new Prime31.ZestKit.Tween<Color>(self, () => self.color, v => self.color = v,
            Prime31.ZestKit.ZestKitLerp.LerpColor, to, duration);
    }

    /// <summary>Tweens SpriteRenderer.color.</summary>
    public static Prime31.ZestKit.ITween<Color> ZKcolorTo(this SpriteRenderer self, Color to, float duration = 0.3f)
    {
        return new Prime31.ZestKit.Tween<Color>(self, () => self.color, v => self.color = v,
            Prime31.ZestKit.ZestKitLerp.LerpColor, to, duration);
    }

    /// <summary>Tweens Text.color.</summary>
    public static Prime31.ZestKit.ITween<Color> ZKcolorTo(this Text self, Color to, float duration = 0.3f)
    {
        return new Prime31.ZestKit.Tween<Color>(self, () => self.color, v => self.color = v,
            Prime31.ZestKit.ZestKitLerp.LerpColor, to, duration);
    }

    /// <summary>Tweens RectTransform.anchoredPosition.</summary>
    public static Prime31.ZestKit.ITween<Vector2> ZKanchoredPositionTo(this RectTransform self, Vector2 to, float duration = 0.3f)
    {
        return new Prime31.ZestKit.Tween<Vector2>(self, () => self.anchoredPosition, v => self.anchoredPosition = v,
            Prime31.ZestKit.ZestKitLerp.LerpVector2, to, duration);
    }

    /// <summary>Tweens Transform.position (world space).</summary>
    public static Prime31.ZestKit.ITween<Vector3> ZKpositionTo(this Transform self, Vector3 to, float duration = 0.3f)
    {
        return new Prime31.ZestKit.Tween<Vector3>(self, () => self.position, v => self.position = v,
            Prime31.ZestKit.ZestKitLerp.LerpVector3, to, duration);
    }

    private static Prime31.ZestKit.ITween<float> AlphaTween(UnityEngine.Object target, Func<Color> getColor, Action<Color> setColor, float to, float duration)
    {
        return new Prime31.ZestKit.Tween<float>(target,
            () => getColor().a,
            a =>
            {
                Color c = getColor();
                c.a = a;
                setColor(c);
            },
            Prime31.ZestKit.ZestKitLerp.LerpFloat, to, duration);
    }
}
