using System;
using System.Collections;
using System.Reflection;
using UnityEngine;
using UnityEngine.Events;
using I2.Loc;
using UnityEngine.SceneManagement;

// Main bootstrap class - this is basically our main().
public class Boot : MonoBehaviour
{
    [SerializeField]
    private bool                    m_mobile;
    [SerializeField]
    private float                   m_splashFadeTime = 2f;
    [SerializeField]
    private float                   m_splashDisplayTime = 2f;
    [SerializeField]
    private GameObject[]            m_prefabsToInstantiate;
    [SerializeField]
    private GameStateManager.GameState  m_initialGameState;
    [SerializeField]
    private LevelData               m_initialLevel;
    [SerializeField]
    private CanvasGroup             m_splashCanvasGroup;
    [SerializeField]
    private Loading                 m_loading;

    private event Action            m_systemInitialisedCallbacks;
    
    public bool                     Initialised         { get; private set; }

    public static Boot              Instance            { get; private set; }

    public bool                     IsMobile            { get { return m_mobile; } }

    public void                     AddSystemInitialisedCallback(Action callback)
                                    {
                                        // Late callers run at once instead of waiting for an event
                                        // that has already fired.
                                        if (Initialised)
                                        {
                                            callback();
                                            return;
                                        }
                                        
                                        m_systemInitialisedCallbacks += callback;
                                    }

    public void                     RemoveSystemInitialisedCallback(Action callback)
                                    {
                                        m_systemInitialisedCallbacks -= callback;
                                    }

    private void                    Awake( )
    {
        // On mobile this component does nothing, not even claiming the instance.
        if (IsMobile)
        {
            return;
        }
        
        // A second Boot, such as from reloading a scene containing one, removes itself so the
        // persistent one stays.
        if (Instance != null)       // ensure this is true - we only ever want one Boot instance
        {
            Destroy(gameObject);    // destroy game object containing this script - we don't want duplicates
            return;                 // exit early
        }

        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        Debug.unityLogger.logEnabled = true;
        
        Logger.Info("Starting up..");

        string          buildFlavour = "RELEASE";

        Logger.Info("Build is {0}", buildFlavour);
        Logger.Info ("Graphics device is '{0}'", SystemInfo.graphicsDeviceName);
        Logger.Info ("Graphics device id is '{0}'", SystemInfo.graphicsDeviceID);
        Logger.Info ("Graphics device vendor id is '{0}'", SystemInfo.graphicsDeviceVendorID);

        Instance = this;    // set a static instance property here using the 'this' keyword - this holds a reference to the current object the function has been called on
        
        // Children are placed at the origin, so the parent must sit there too.
        transform.position = Vector3.zero;
        Application.targetFrameRate = 60;

        // DontDestroyOnLoad marks this object as persistent across scene loads - don't want the 'System' objects to be destroyed.
        DontDestroyOnLoad(gameObject);
        
        // The initial scene can be additive, so hide the background before the system is initialised. We will clear this once the system has actually initialised.
        if (m_loading)
        {
            m_loading.SetEnabled(false);
        }

        // Set some settings we want from ZestKit - should be configured appropriately for what you need..
        Prime31.ZestKit.ZestKit.cacheColorTweens = true;
        Prime31.ZestKit.ZestKit.cacheFloatTweens = true;

        StartCoroutine(Init());
    }

    private IEnumerator                 Init( )
    {
        // Fade in the splash
        Prime31.ZestKit.ITween<float>   splashTween = null;
        if (m_splashCanvasGroup)
        {
            splashTween = m_splashCanvasGroup.ZKalphaTo(1f, m_splashFadeTime).setFrom(0f);
            splashTween.start();
        }

        // Init localization
        LocalizationManager.InitializeIfNeeded();
        
        string          currentLanguage = LocalizationManager.CurrentLanguage;
        Logger.Info("Current language is '{0}'", currentLanguage);

        // Instantiate all the 'System' objects
        Make<EventManager>();
        // One system per frame spreads start-up cost and lets each Awake run before the next is
        // made; the order is the dependency order.
        yield return null;
        Make<CoroutineManager>();
        yield return null;
        Make<BatchRenderer>();
        yield return null;
        Make<MenuManager>();
        yield return null;
        Make<AnalyticsManager>();
        yield return null;
        Make<SaveController>();
        yield return null;
        Make<PackManager>();
        yield return null;
        Make<Sequencer>();
        yield return null;
        Make<LevelController>();
        yield return null;
        Make<SoundPlayer>();
        yield return null;
        Make<NotePlayer>();
        yield return null;
        Make<GameStateManager>();
        yield return null;
        Make<FxManager>();
        yield return null;
        Make<PlayerController>();
        yield return null;
        Make<SampleSet>();
        yield return null;

        // Load the additive scenes.
        AsyncOperation      loadPauseMenu = SceneManager.LoadSceneAsync("PauseMenu", LoadSceneMode.Additive);
        // The menu scenes load after the systems they use exist.
        yield return loadPauseMenu;
        
        AsyncOperation      loadHud = SceneManager.LoadSceneAsync("Hud_PC", LoadSceneMode.Additive);
        yield return loadHud;
        
        // Shows the loading background only if user samples actually need loading.
        if (Singleton<SampleSet>.Instance.LoadUserDefinedSamples() && m_loading)
        {
            m_loading.SetEnabled(true);
        }

        while (Singleton<SampleSet>.Instance.IsLoading)
        {
            // Wait for sample set to complete loading
            yield return null;
        }

        // Clear the background
        if (m_loading)
        {
            m_loading.SetEnabled(false);
        }

        // Show the splash for its display time, then fade it out.
        if (splashTween != null)
        {
            // Wait for fade into the splash screen.
            while (splashTween.isRunning())
            {
                yield return null;
            }

            // Wait for the actual displaytime.
            yield return new WaitForSeconds(m_splashDisplayTime);

            // Fade out the splash screen.
            splashTween = m_splashCanvasGroup.ZKalphaTo(0f, m_splashFadeTime).setFrom(1f);
            splashTween.start();

            // Wait till finished
            while (splashTween.isRunning())
            {
                yield return null;
            }
        }

        // Set before callbacks fire so any callback that adds another runs it directly.
        Initialised = true;
        
        // If anything wants to know when we've finished initialising here is the chance.
        if (m_systemInitialisedCallbacks != null)
        {
            m_systemInitialisedCallbacks();
        }

        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.SystemInitialised, null);

        // Cleared after firing so callbacks run once and their targets are not kept alive.
        m_systemInitialisedCallbacks = null;
        
        // The game state starts only once everything above is ready.
        Singleton<GameStateManager>.Instance.Init(m_initialGameState, m_initialLevel);
    }

    void                                OnUnhandledException(System.Object sender, UnhandledExceptionEventArgs e)
    {
        var     exception = e.ExceptionObject as Exception;
        print("UnhandledException:");
	    if (exception == null)
        {
            print("Exception object is null");
            return;
        }
	    print(exception.Message);
	    print(exception.StackTrace);
    }

    // Helper function to instantiate prefabs of objects by type.
    private GameObject                  MakeFromPrefab<T>(GameObject[] prefabs)
    {
        for (int i = 0; i < prefabs.Length; ++i)
        {
            // Reads the field, not the parameter; both are the same array at the single call site.
            GameObject  go = m_prefabsToInstantiate[ i ];
            // The first prefab carrying a T component wins.
            if (go.GetComponent<T>() != null)
            {
                return Instantiate(go);
            }
        }

        return null;
    }
    // Instantiate a system object of type T.
    private void                        Make<T>() where T : MonoBehaviour
    {
        Type            type = typeof(T);
        GameObject      go = MakeFromPrefab<T>(m_prefabsToInstantiate);
        if (go == null)
        {
            // If we didn't have a specific prefab set, instantiate dynamically..
            go = new GameObject();
            go.AddComponent<T>();
        }

        // Move system object to being a child of this object (just for the heirarchy to be tidier in scene view).
        Transform       transform = go.transform;
        transform.parent = this.transform;

        // Level Controller is a special case as we need it at the top level in the scene view as it gets parented to a random level piece.
        if (type != typeof(LevelController))
        {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
        }

        go.name = type.Name;
    }

    // Tear down a system object.
    private void                        Destroy<T>() where T : Singleton<T>
    {
        // The instance is found by reflection because it is a static on the generic base; a null
        // instance throws here.
        PropertyInfo    instanceProperty = typeof(T).GetProperty("Instance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
        MonoBehaviour   mb = instanceProperty.GetValue(null, null) as MonoBehaviour;
        Destroy(mb.gameObject);
    }
}
