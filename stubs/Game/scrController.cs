// Stand-in for the host game's player controller: the planets turn around the current floor, a key press (or
// autoplay) hits the floor and moves on to the next one, a late miss fails, the last floor is the portal.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MonsterLove.StateMachine;
using UnityEngine;
using UnityEngine.SceneManagement;

public class scrController : StateBehaviour
{
    public static scrController instance;
    public static int deaths;

    private static readonly KeyCode[] allKeys = ((KeyCode[])Enum.GetValues(typeof(KeyCode))).Distinct()
        .Where(k => k != KeyCode.None && k != KeyCode.Escape).ToArray();

    public scrPlanet chosenPlanet;
    public scrFloor currFloor;
    public int currentSeqID;
    public bool isCW = true;
    public double speed = 1.0;
    /// <summary>True on the world map (not inside a level).</summary>
    public bool gameworld;
    public bool paused;
    public bool audioPaused;
    public bool responsive = true;
    public bool goShown;
    public bool noFail;
    public bool noFailInfiniteMargin;
    public bool midspinInfiniteMargin;
    public bool multipressPenalty;
    public bool levelWasSkipped;
    public int consecMultipressCounter;
    /// <summary>Song positions of the key presses not yet used by a hit.</summary>
    public List<double> keyTimes = new List<double>();
    public scrFailBar failbar;
    public scrHitErrorMeter errorMeter;
    public scrMistakesManager mistakesManager;
    public PauseMenu pauseMenu;

    private bool exitingToMainMenu;

    public States state => GetState() is States s ? s : States.Idle;
    /// <summary>The state as the level reports it: the editor's test play reports Idle while the player has control (the mod's hit check reads it so).</summary>
    public States currentState => ADOBase.isLevelEditor && state == States.PlayerControl ? States.Idle : state;
    public scrCamera camy => scrCamera.instance;

    /// <summary>Makes the two planets (red one chosen), the fail bar, the mistakes manager and a hidden pause menu.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        var red = new GameObject("PlanetRed").AddComponent<scrPlanet>();
        var blue = new GameObject("PlanetBlue").AddComponent<scrPlanet>();
        red.isRed = true;
        red.other = blue;
        blue.other = red;
        chosenPlanet = red;
        failbar = gameObject.AddComponent<scrFailBar>();
        mistakesManager = new scrMistakesManager();
        var menu = new GameObject("PauseMenu");
        menu.SetActive(false);
        pauseMenu = menu.AddComponent<PauseMenu>();
    }

    /// <summary>
    /// Outside the editor and scnGame (which start play themselves) the level starts at the checkpoint. The engine
    /// runs Start before the end of the scene's first frame; a play begun by then is not undone.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start()
    {
        if (scnGame.instance == null && !ADOBase.isLevelEditor)
            Start_Rewind(GCS.checkpointNum);
        else if (GetState() == null)
            ChangeState(States.Idle);
    }

    private void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    /// <summary>
    /// Puts the chosen planet on floor seqID (at its entry angle), starts the song wound back to a countdown before
    /// the floor's entry time, shows the press-to-start text and starts the countdown (passing through Checkpoint
    /// when the floor is not the first).
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Start_Rewind(int _currentSeqID)
    {
        var floors = scrLevelMaker.instance?.listFloors;
        currentSeqID = _currentSeqID;
        keyTimes.Clear();
        paused = audioPaused = goShown = false;
        Time.timeScale = 1f;
        if (floors == null || _currentSeqID < 0 || _currentSeqID >= floors.Count)
        {
            ChangeState(States.Idle);
            return;
        }
        currFloor = floors[_currentSeqID];
        chosenPlanet.angle = chosenPlanet.cachedAngle = currFloor.entryangle;
        chosenPlanet.targetExitAngle = currFloor.exitangle;
        var conductor = scrConductor.instance;
        if (conductor != null)
        {
            conductor.SetupConductorWithLevelData(scnGame.instance?.levelData);
            conductor.StartCoroutine(conductor.StartMusicCo());
            conductor.ScrubMusicToTime(currFloor.entryTime - conductor.countdownTicks * conductor.crotchet);
        }
        FindObjectOfType<scrPressToStart>()?.ShowText();
        if (_currentSeqID > 0)
            ChangeState(States.Checkpoint);
        ChangeState(States.CountdownN3);
    }

    public void Restart(bool fromBeginning = false)
    {
        if (fromBeginning)
            GCS.checkpointNum = 0;
        if (scnGame.instance != null)
            scnGame.instance.Play(GCS.checkpointNum);
        else
            Start_Rewind(GCS.checkpointNum);
    }

    /// <summary>
    /// Escape pauses. During the countdown the state follows the beats left before the floor's entry time; under
    /// player control a key hits, autoplay hits at the exit angle, a mid-spin floor is passed at once and a planet
    /// too late past its exit angle fails.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && state != States.Idle)
            TogglePauseGame();
        var conductor = scrConductor.instance;
        if (paused || currFloor == null || chosenPlanet == null || conductor == null)
            return;
        switch (state)
        {
            case States.CountdownN3:
            case States.CountdownN2:
            case States.CountdownN1:
                double beatsLeft = (currFloor.entryTime - conductor.songposition_minusi) / conductor.crotchet;
                var next = beatsLeft <= 0 ? States.PlayerControl
                    : beatsLeft <= 1 ? States.CountdownN1
                    : beatsLeft <= 2 ? States.CountdownN2 : States.CountdownN3;
                if (next != state)
                    ChangeState(next);
                break;
            case States.PlayerControl:
                if (currFloor.midSpin)
                    Hit(true);
                else if (ValidInputWasTriggered())
                    Hit();
                else if (RDC.auto && (chosenPlanet.angle - chosenPlanet.targetExitAngle) * (isCW ? 1 : -1) >= 0)
                    Hit(true);
                else if (CurrentMargin() == HitMargin.TooLate)
                    FailAction();
                break;
        }
    }

    private HitMargin CurrentMargin()
    {
        var conductor = scrConductor.instance;
        if (conductor == null)
            return HitMargin.Perfect;
        return scrMisc.GetHitMargin(chosenPlanet.angle, chosenPlanet.targetExitAngle, isCW, conductor.bpm * speed, conductor.song.pitch);
    }

    /// <summary>True when a key went down this frame; each press is added to keyTimes.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool ValidInputWasTriggered()
    {
        bool any = false;
        foreach (var key in allKeys)
            if (Input.GetKeyDown(key))
            {
                keyTimes.Add(scrConductor.instance.songposition_minusi);
                any = true;
            }
        return any;
    }

    /// <summary>
    /// Judges the hit (scrMisc.GetHitMargin) into the mistakes manager. Unless autoHit, a TooEarly press stays on the
    /// floor. Otherwise the other planet is chosen (not on a mid-spin floor), the next floor becomes current with the
    /// angle past the exit carried over, and landing on the last floor is the portal.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Hit(bool autoHit = false)
    {
        if (currFloor == null || chosenPlanet == null)
            return;
        var margin = CurrentMargin();
        keyTimes.Clear();
        mistakesManager.AddHit(margin);
        if (!autoHit && margin == HitMargin.TooEarly)
            return;
        var next = currFloor.nextfloor;
        if (next == null)
            return;
        var planet = chosenPlanet;
        if (!currFloor.midSpin)
            planet.SwitchChosen();
        double past = planet.angle - planet.targetExitAngle;
        currFloor = next;
        currentSeqID = next.seqID;
        chosenPlanet.angle = chosenPlanet.cachedAngle = next.entryangle + past;
        chosenPlanet.targetExitAngle = next.exitangle;
        if (next.nextfloor == null)
            OnLandOnPortal();
    }

    /// <summary>A miss: with no-fail the planet moves on anyway, else the player dies.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void FailAction()
    {
        if (noFail)
        {
            Hit(true);
            return;
        }
        deaths++;
        audioPaused = true;
        ChangeState(States.Fail);
    }

    /// <summary>The level is won; a custom level's result is saved.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnLandOnPortal()
    {
        ChangeState(States.Won);
        if (scnGame.instance != null)
            mistakesManager.SaveCustom();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TogglePauseGame()
    {
        paused = !paused;
        audioPaused = paused;
        Time.timeScale = paused ? 0f : 1f;
        pauseMenu?.gameObject.SetActive(paused);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void QuitToMainMenu()
    {
        exitingToMainMenu = true;
        Time.timeScale = 1f;
        SceneManager.LoadScene("scnLevelSelect");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PlayerControl_Enter()
    {
        goShown = true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Checkpoint_Enter()
    {
        keyTimes.Clear();
    }
}
