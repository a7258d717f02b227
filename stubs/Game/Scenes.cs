// Stand-in for the host game's scene scripts: the shared base (ADOBase) with its shortcuts to the scene's
// singletons, the custom level scene (scnGame), the level editor (scnEditor), the audio manager and the global
// controller.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using ADOFAI.Editor;
using ADOFAI.Editor.Actions;
using ADOFAI.EditorConstants;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ADOBase : MonoBehaviour
{
    public static GlobalController gc = new GlobalController();
    public static AudioManager audioManager = new AudioManager();

    public static scrController controller => scrController.instance;
    public static scrConductor conductor => scrConductor.instance;
    public static scrLevelMaker lm => scrLevelMaker.instance;
    public static scnEditor editor => scnEditor.instance;

    /// <summary>The level editor is open.</summary>
    public static bool isLevelEditor => scnEditor.instance != null;
    /// <summary>A level is played in the scnGame scene (outside the editor).</summary>
    public static bool isScnGame => scnGame.instance != null && !isLevelEditor;
    /// <summary>The custom level select is open.</summary>
    public static bool isCLS => SceneManager.GetActiveScene().name == "scnCLS";
    /// <summary>A custom level is played from the custom level select (scnGame without an internal level).</summary>
    public static bool isCLSLevel => isScnGame && string.IsNullOrEmpty(GCS.internalLevelName);
    public static bool isOfficialLevel => !isLevelEditor && !isCLSLevel && !isCLS;

    public static void RestartScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void GoToCalibration()
    {
        SceneManager.LoadScene("scnCalibration");
    }
}

/// <summary>Loads scenes for the game; the stand-in loads no MP3 files.</summary>
public class AudioManager
{
    public void StopLoadingMP3File() { }

    /// <summary>The editor loads on the next frame, as the engine's scene loads do, so the caller's code after this call runs first.</summary>
    public void GoToLevelEditor()
    {
        var load = new GameObject("LoadLevelEditor");
        Object.DontDestroyOnLoad(load);
        load.AddComponent<SceneLoadNextFrame>().sceneName = "scnEditor";
    }
}

/// <summary>Loads its scene in its first Update, then goes.</summary>
public class SceneLoadNextFrame : MonoBehaviour
{
    public string sceneName;

    private void Update()
    {
        Destroy(gameObject);
        SceneManager.LoadScene(sceneName);
    }
}

/// <summary>Game-wide resources: the interface sound effects (no clips in the stand-in).</summary>
public class GlobalController
{
    public AudioClip[] soundEffects = new AudioClip[3];
}

/// <summary>The custom level scene: plays the level of the level maker from a tile.</summary>
public class scnGame : MonoBehaviour
{
    public static scnGame instance;

    public LevelData levelData = new LevelData();
    /// <summary>The key of the song that is loaded.</summary>
    private string currentSongKey = "";

    public scrLevelMaker levelMaker => scrLevelMaker.instance;

    private void Awake()
    {
        instance = this;
    }

    /// <summary>Outside the editor the level starts at the checkpoint.</summary>
    private void Start()
    {
        if (!ADOBase.isLevelEditor)
            Play(GCS.checkpointNum);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }

    /// <summary>Starts play on tile seqID.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Play(int seqID)
    {
        scrController.instance?.Start_Rewind(seqID);
    }
}

/// <summary>The level editor: opens a level, plays it from the selected floor, goes back to edit mode.</summary>
public class scnEditor : MonoBehaviour
{
    public static scnEditor instance;

    public List<scrFloor> selectedFloors = new List<scrFloor>();
    public float playbackSpeed = 1f;
    public Canvas floorButtonCanvas;
    public Button buttonNoFail;
    public Image autoImage;
    public RectTransform editorDifficultySelector;
    public Camera camera;

    private Dictionary<EditorTabKey, List<EditorKeyShortcut>> shortcutsDictionary = new Dictionary<EditorTabKey, List<EditorKeyShortcut>>
    {
        [EditorTabKey.Testing] = new List<EditorKeyShortcut>
        {
            new EditorKeyShortcut("ExitPlayMode", KeyCode.Escape, KeyCode.None, true, false, false, KeyModifier.None, true)
        }
    };

    public scnGame customLevel => scnGame.instance;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        buttonNoFail = new GameObject("buttonNoFail").AddComponent<Button>();
        buttonNoFail.gameObject.AddComponent<Image>();
        autoImage = new GameObject("autoImage").AddComponent<Image>();
        editorDifficultySelector = new GameObject("editorDifficultySelector").AddComponent<RectTransform>();
        camera = new GameObject("EditorCamera").AddComponent<Camera>();
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>The stand-in cannot read level files: the level is the one the host built; the first floor is selected.</summary>
    public void OpenLevel(string path)
    {
        ResetScene();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ResetScene()
    {
        selectedFloors.Clear();
        var floors = ADOBase.lm?.listFloors;
        if (floors != null && floors.Count > 0)
            selectedFloors.Add(floors[0]);
    }

    /// <summary>Plays from the first selected floor.</summary>
    public void Play()
    {
        var floor = selectedFloors.Count > 0 ? selectedFloors[0] : null;
        customLevel?.Play(floor != null ? floor.seqID : 0);
    }

    /// <summary>Stops play: the controller goes idle and the song stops.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SwitchToEditMode(bool clsToEditor = false)
    {
        scrController.instance?.ChangeState(States.Idle);
        var conductor = scrConductor.instance;
        if (conductor != null)
        {
            conductor.hasSongStarted = false;
            conductor.song.Stop();
        }
    }

    public void TryQuitToMenu()
    {
        SceneManager.LoadScene("scnLevelSelect");
    }
}
