// Stand-in for Unity's renderers, camera, canvas and particles (no Unity on this machine): nothing is
// drawn; the values the game sets are kept and read back (colours, sprites, sorting order, alpha), and a
// particle system is alive while it plays and while the particles it emitted live.
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] private bool m_Enabled = true;
        [SerializeField] private Material m_Material;
        [SerializeField] private int m_SortingOrder;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }

        public Material material
        {
            get { return m_Material ?? (m_Material = new Material { name = name }); }
            set { m_Material = value; }
        }

        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private Sprite m_Sprite;

        public Color color { get { return m_Color; } set { m_Color = value; } }

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Camera : Behaviour
    {
        [SerializeField] private Color m_BackGroundColor = Color.black;
        [SerializeField] private float m_OrthographicSize = 5f;
        [SerializeField] private RenderTexture m_TargetTexture;

        /// <summary>The first enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get { return Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera"); }
        }

        /// <summary>The camera rendering now; nothing renders here.</summary>
        public static Camera current { get { return null; } }

        public Color backgroundColor { get { return m_BackGroundColor; } set { m_BackGroundColor = value; } }

        public float orthographicSize { get { return m_OrthographicSize; } set { m_OrthographicSize = value; } }

        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }

        /// <summary>
        /// Always the screen size: targetTexture and the viewport rect are not used, while in Unity
        /// a camera that renders to a texture reports that texture's size.
        /// </summary>
        public int pixelWidth { get { return Screen.width; } }

        public int pixelHeight { get { return Screen.height; } }

        /// <summary>Orthographic projection: the camera's view of 2*orthographicSize world units high fills the screen.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // Always orthographic, and the camera's rotation and viewport rect are ignored; in
            // Unity a perspective camera or a turned camera gives a different point.
            float unit = Screen.height / (2f * m_OrthographicSize);
            Vector3 offset = position - transform.position;
            return new Vector3(Screen.width * 0.5f + offset.x * unit, Screen.height * 0.5f + offset.y * unit, offset.z);
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        [SerializeField] private float m_ScaleFactor = 1f;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private RenderMode m_RenderMode;
        [SerializeField] private int m_SortingOrder;

        public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }

        public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }

        public RenderMode renderMode { get { return m_RenderMode; } set { m_RenderMode = value; } }

        public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }

        /// <summary>
        /// Does nothing here, while in Unity it brings every canvas's layout and geometry up to
        /// date at once.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public sealed class CanvasGroup : Behaviour
    {
        [SerializeField] private float m_Alpha = 1f;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private bool m_BlocksRaycasts = true;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public bool blocksRaycasts { get { return m_BlocksRaycasts; } set { m_BlocksRaycasts = value; } }
    }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] private float m_Duration = 1f;
        [SerializeField] private bool m_Looping;
        [SerializeField] private float m_SimulationSpeed = 1f;
        [SerializeField] private float m_StartLifetime = 1f;
        [SerializeField] private float m_RateOverTime = 10f;
        [SerializeField] private Color m_StartColor = Color.white;
        private bool m_playing;
        private float m_playStart;
        private float m_particlesEnd = float.NegativeInfinity;

        public struct MinMaxCurve
        {
            public float constant { get; set; }

            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve { constant = constant }; }
        }

        public struct MinMaxGradient
        {
            public Color color { get; set; }

            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient { color = color }; }
        }

        public struct MainModule
        {
            internal ParticleSystem m_system;

            public float simulationSpeed { get { return m_system.m_SimulationSpeed; } set { m_system.m_SimulationSpeed = value; } }

            public MinMaxGradient startColor { get { return m_system.m_StartColor; } set { m_system.m_StartColor = value.color; } }

            public float duration { get { return m_system.m_Duration; } }

            public bool loop { get { return m_system.m_Looping; } set { m_system.m_Looping = value; } }
        }

        public struct EmissionModule
        {
            internal ParticleSystem m_system;

            public MinMaxCurve rateOverTime { get { return m_system.m_RateOverTime; } set { m_system.m_RateOverTime = value.constant; } }
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
            public Color32 startColor { get; set; }
            public bool applyShapeToPosition { get; set; }
        }

        public MainModule main { get { return new MainModule { m_system = this }; } }

        public EmissionModule emission { get { return new EmissionModule { m_system = this }; } }

        public bool isPlaying { get { return m_playing && (m_Looping || Time.time - m_playStart < m_Duration); } }

        public void Play()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
            {
                system.m_playing = true;
                system.m_playStart = Time.time;
                system.m_particlesEnd = system.m_Looping ? float.PositiveInfinity : Time.time + system.m_Duration + system.m_StartLifetime;
            }
        }

        public void Stop()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
            {
                if (system.m_playing)
                {
                    system.m_particlesEnd = Mathf.Min(system.m_particlesEnd, Time.time + system.m_StartLifetime);
                }
                system.m_playing = false;
            }
        }

        public void Clear()
        {
            foreach (ParticleSystem system in GetComponentsInChildren<ParticleSystem>())
            {
                system.m_particlesEnd = float.NegativeInfinity;
            }
        }

        public void Emit(EmitParams emitParams, int count)
        {
            // The emit parameters are ignored and nothing is spawned. Only the end time of the new
            // particles is pushed out by startLifetime, so IsAlive stays true that long. isPlaying
            // does not change.
            if (count > 0)
            {
                m_particlesEnd = Mathf.Max(m_particlesEnd, Time.time + m_StartLifetime);
            }
        }

        /// <summary>Playing, or with particles still alive (they live startLifetime after they are emitted).</summary>
        public bool IsAlive()
        {
            return GetComponentsInChildren<ParticleSystem>().Any(s => Time.time < s.m_particlesEnd);
        }
    }
}
