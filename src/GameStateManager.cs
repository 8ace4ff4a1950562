/*
 * Steers the top-level flow between boot, level select and in-game. Init subscribes to events,
 * restores LastLevel from a saved "pack|level" string, and either starts the boot sequence (wait,
 * unload the Startup scene, load the Splash level) or loads the given level. LoadLevel broadcasts
 * the LoadLevel event, then a coroutine unloads the menu scene, logs analytics for ordinary levels
 * and hands the level to LevelController. On ReturnToMainMenu it either chains to the level's
 * NextLevel or loads the menu scene additively.
 */
using System.Collections;
using System.IO;
using Prime31.ZestKit;
using UnityEngine;
using UnityEngine.SceneManagement;

public class GameStateManager : Singleton<GameStateManager>
{
    public enum GameState
    {
        Boot,
        LevelSelect,
        InGame
    }
    
    [SerializeField] private float m_bootDelay = 1.5f;
    
    private GameState m_state;
    public LevelData LastLevel { get; private set; }
    public string ReturnMenu { get; set; }

    public bool InGame { get { return m_state == GameState.InGame; } }
    
    public void LoadSplash()
    {
        string nextLevel = "Splash";
        // Loads the asset at Resources path "Levels/Splash".
        var nextLevelData = Resources.Load<LevelData>("Levels/" + nextLevel);
        LoadLevel(nextLevelData);
    }
    
    public void LoadLevel(LevelData levelData, string returnMenu = null)
    {
        // A null or empty returnMenu keeps the previous ReturnMenu.
        if(string.IsNullOrEmpty(returnMenu) == false){ this.ReturnMenu = returnMenu; };
        // Listeners such as FxManager react to the new level before any scene work begins.
        Singleton<EventManager>.Instance.BroadcastEvent(EventManager.Event.LoadLevel, levelData);
        
		string mainMenu = "Menus_PC";
     
        Singleton<CoroutineManager>.Instance.StartCoroutine(LoadLevelWithUnload(levelData, mainMenu));
    }
    
    public void Init(GameState initialGameState, LevelData initialLevel)
    {
        // Event registo
        EventManager eventManager = Singleton<EventManager>.Instance;
        eventManager.RegisterEventCallback(EventManager.Event.ReturnToMainMenu, OnReturnToMainMenu);
        eventManager.RegisterEventCallback(EventManager.Event.PreGameReset, OnPreGameReset);

        // Read last level as text info
        string lastLevel = Singleton<SaveController>.Instance.GetString(SaveController.Keys.LastLevelPlayed);
        // "PackA|Level3" splits into two parts; a string with no pipe or with extra pipes leaves
        // LastLevel unset.
        var lastLevelInfo = lastLevel.Split('|');
        if (lastLevelInfo != null && lastLevelInfo.Length == 2){
            string packName = lastLevelInfo[0];
            string levelName = lastLevelInfo[1];
            var packManager = Singleton<PackManager>.Instance;
            var selectedPack = packManager.SelectedLevelPack;
            // The saved level is restored only if its pack is the currently selected one.
            if (selectedPack != null && selectedPack.Name.Equals(packName)){
                var packLevels = selectedPack.Levels;
                for (int i = 0; i < packLevels.Count; i ++) {
                    var packLevel = packLevels[i];
                    if ((packLevel.LevelData != null) && packLevel.LevelData.name.Equals(levelName)) {
                        LastLevel = packLevel.LevelData;
                        break;
                    }
                } // for
            } // if (selectedPack != null && selectedPack.Name.Equals(packName))
        } // if (lastLevelInfo != null && lastLevelInfo.Length == 2)
        
        // Init starting state
        m_state = initialGameState;
        // Boot runs on this object and InGame runs on CoroutineManager; LevelSelect starts nothing
        // here.
        if (m_state == GameState.Boot){ StartCoroutine(LoadSplashImp()); }
        else if (m_state == GameState.InGame){
            Singleton<CoroutineManager>.Instance.StartCoroutine(LoadInitialLevel(initialLevel));
        }
    }

    private IEnumerator LoadInitialLevel(LevelData initialLevel){
        // Clear out the unusual Startup scene
        string startupSceneName = Path.GetFileName(initialLevel.Scene);
        // Takes the file-name part of the level's scene path, then waits for that scene to unload
        // before loading the level.
        yield return SceneManager.UnloadSceneAsync(startupSceneName);
        LoadLevel(initialLevel);
    }
        
    private IEnumerator LoadLevelWithUnload(LevelData levelData, string mainMenu)
    {
	  	// The menu scene is unloaded only if it is currently loaded.
	  	if(SceneManager.GetSceneByName(mainMenu).isLoaded){
      		yield return SceneManager.UnloadSceneAsync(mainMenu);
		}
		
        if (!levelData.IsSplash && !levelData.IsOnboardingLevel){
            // Load counts and analytics cover only ordinary levels, not the splash or onboarding.
            levelData.IncLevelLoaded();
            
            if (levelData.Pack != null)
            {
                var parameters = new System.Collections.Generic.Dictionary<string, object>
                {
                    {"pack", levelData.Pack.Name},
                    {"name", levelData.name}
                };
                Singleton<AnalyticsManager>.Instance.LogEvent("levelLoad", parameters);
            }
        }
        
        LevelController.Instance.LoadLevel(levelData, true, true);
    }
    
    private IEnumerator LoadSplashImp(){
        // Load the current pack in gameplay theme only
        Singleton<PackManager>.Instance.SetOverrideWithDefaultTheme(true, 0);
        
        // Give the system a moment to catch its breath
        yield return new WaitForSeconds(m_bootDelay);
        
        // Unload the unusual Startup scene
        var startupScene = SceneManager.GetSceneByName("Startup_PC");
        if (startupScene.isLoaded){
            yield return SceneManager.UnloadSceneAsync(startupScene);
        }

        LoadSplash();
    }
    
    private void OnPreGameReset(object userdata)
    {
        m_state = GameState.InGame;
    }
    
    private void OnReturnToMainMenu(object userdata)
    {
        var lastLevelData = LevelController.Instance.LevelData;
        var nextLevel = lastLevelData.NextLevel;
        bool nextLevelValid = (string.IsNullOrEmpty(nextLevel) == false);
        
        // Splash handling
        bool splashComplete = lastLevelData.IsSplash;
        bool lastLevelWasSpecial = lastLevelData.IsSplash || lastLevelData.IsOnboardingLevel; 
        bool onboardComplete = (Singleton<SaveController>.Instance.GetInt(SaveController.Keys.OnboardingComplete) == 1);
        
        // Determine next course of action
        if (nextLevelValid && !(splashComplete && onboardComplete))
        {
            // Try load the next level into the game
            var nextLevelData = Resources.Load<LevelData>(string.Format("Levels/{0}", nextLevel));
            if (nextLevelData == null)
            {
                Debug.LogError(string.Format("Unknown level '{0}'", nextLevel));
                // On a missing asset the state stays unchanged and nothing loads.
                return;
            }
        
            m_state = GameState.InGame;
            
            LoadLevel(nextLevelData);
        }
        else
        {
            // Remember last level to scroll to
            if (lastLevelWasSpecial == false){
                // Only ordinary levels are remembered for the level select to scroll to.
                LastLevel = lastLevelData;
            }
			
			m_state = GameState.LevelSelect;
            StartCoroutine(LoadLevelSelect(lastLevelWasSpecial));
        }
    }
    
    private IEnumerator LoadLevelSelect(bool lastLevelWasSpecial)
    {
        var packManager = Singleton<PackManager>.Instance;
        
        // Move to default colours if we are playing a onboarding or other special level
        if (lastLevelWasSpecial && packManager.IsOverrideWithDefaultTheme){
            // Requires an FxControl in the loaded scenes; the gameplay effects stop before the 0.5
            // s theme change.
            FindObjectOfType<FxControl>().DisableFxImmediate(); // Kill the gameplay FX before
            packManager.SetOverrideWithDefaultTheme(false, 0.5f);
            yield return new WaitForSeconds(0.5f);
        }
        
        // Load load level select
        string mainMenu = "Menus_PC";
     
        // After a special level the menu always reopens at "MainMenu".
        if (lastLevelWasSpecial){ ReturnMenu = "MainMenu"; }
        yield return SceneManager.LoadSceneAsync(mainMenu, LoadSceneMode.Additive);
        // The menu scene becomes the active scene once its additive load finishes.
        SceneManager.SetActiveScene(SceneManager.GetSceneByName(mainMenu));
    }
}
