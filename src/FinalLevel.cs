/*
 * Runs the hidden stages of the final level. On load it reads saved progress and raises the secret
 * obstacles that match the conditions recorded on earlier completions. On each completion it
 * records which condition the run met and moves to the next stage. The simulator's start, boarding
 * and completion events feed it, and OnPassengerBoarded keeps the run's first boarded passenger
 * for GetConditionMet. Every obstacle activated goes into activeObstacles, which SecretEnding
 * lights in that order before handing over to the credits.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Level))]
[RequireComponent(typeof(Simulator))]
public class FinalLevel : MonoBehaviour
{
    public enum SecretObstacleRaiseCondition
    {
        /// <summary>
        /// Means no condition has been recorded yet; RaiseSecretObstacles stops at whichever stage
        /// reads None.
        /// </summary>
        None = -1,
        OuterFourPassengers,
        FirstCarriageSlimed,
        Other
    }

    private AudioSource audio;
    private AutoSizeCamera autoSize;
    private Game game;
    private Level level;
    private Simulator simulator;
    private LevelUI ui;
    private Progress progress;
    private Passenger firstPassengerBoarded;
    /// <summary>
    /// Filled by ActivateSecretObstacle in activation order, so first-condition obstacles come
    /// before second-condition ones when the ending lights them.
    /// </summary>
    private List<SecretObstacle> activeObstacles;
    public Sounds sounds;
    public float durationForCameraZoom;
    public float delayBeforeSecretEnding;
    public float delayBetweenLightingObstacles;
    public float delayBetweenObstaclesAndDisplays;
    public float delayBetweenWarpingDisplays;
    public SecretObstacle[] obstaclesForOuterFourPassengers;
    public SecretObstacle[] obstaclesForFirstCarriageSlimed;
    public SecretObstacle[] obstaclesForOther;
    public Passenger[] outerFourPassengers;
    public Carriage firstCarriage;
    public SecretSolutionDisplay[] secretSolutionDisplays;
    public TrackCurve regularTrackCurve;
    public TrackCurve creditsTrackCurve;

    private void Awake()
    {
        audio = GetComponent<AudioSource>();
        autoSize = FindObjectOfType<AutoSizeCamera>();
        game = GetComponent<Game>();
        level = GetComponent<Level>();
        simulator = GetComponent<Simulator>();
        ui = FindObjectOfType<LevelUI>();
        activeObstacles = new List<SecretObstacle>();
    }

    private void OnEnable()
    {
        simulator.onStart.AddListener(OnStart);
        simulator.onPassengerBoarded.AddListener(OnPassengerBoarded);
        simulator.onComplete.AddListener(OnComplete);
    }

    private void OnDisable()
    {
        simulator.onStart.RemoveListener(OnStart);
        simulator.onPassengerBoarded.RemoveListener(OnPassengerBoarded);
        simulator.onComplete.RemoveListener(OnComplete);
    }

    private void Start()
    {
        progress = FindObjectOfType<Progress>();
        // Progress may not be loaded yet when Start runs, and every branch of RaiseSecretObstacles
        // reads saved flags, so setup waits for Loaded.
        if (progress.Loaded)
        {
            Setup();
        }
        else
        {
            StartCoroutine(SetupWhenReady());
        }
    }

    private IEnumerator SetupWhenReady()
    {
        while (!progress.Loaded)
        {
            yield return null;
        }
        Setup();
    }

    private void Setup()
    {
        RaiseSecretObstacles();
    }

    /// <summary>
    /// Stages are gated in order. Full completion hides the displays and raises nothing. The first
    /// stage needs the two-monolith unlock and a recorded first condition; the second also needs
    /// the four-monolith unlock and a second condition. A stage's raise is animated only while its
    /// intro is due, then marked shown and saved; later loads snap obstacles straight to raised.
    /// Only a fully raised second stage swaps the credits track curve in for the regular one.
    /// </summary>
    private void RaiseSecretObstacles()
    {
        if (progress.HasCompletedFinalLevelWithFourMonoliths())
        {
            foreach (SecretSolutionDisplay display in secretSolutionDisplays)
            {
                // Hides each display's parent object, not only the display itself.
                display.transform.parent.gameObject.SetActive(false);
            }
            return;
        }
        if (!progress.HasUnlockedFinalLevelTwoMonoliths())
        {
            return;
        }
        SecretObstacleRaiseCondition firstCondition = progress.FinalLevelFirstConditionMet;
        if (firstCondition == SecretObstacleRaiseCondition.None)
        {
            return;
        }
        if (progress.ShouldIntroFinalLevelTwoMonoliths())
        {
            RaiseSecretObstaclesForCondition(firstCondition);
            progress.ShowedIntroForFinalLevelTwoMonoliths();
            progress.Save();
        }
        else
        {
            InstantlyRaiseSecretObstaclesForCondition(firstCondition);
        }
        if (!progress.HasUnlockedFinalLevelFourMonoliths())
        {
            return;
        }
        SecretObstacleRaiseCondition secondCondition = progress.FinalLevelSecondConditionMet;
        if (secondCondition == SecretObstacleRaiseCondition.None)
        {
            return;
        }
        if (progress.ShouldIntroFinalLevelFourMonoliths())
        {
            RaiseSecretObstaclesForCondition(secondCondition);
            progress.ShowedIntroForFinalLevelFourMonoliths();
            progress.Save();
        }
        else
        {
            InstantlyRaiseSecretObstaclesForCondition(secondCondition);
        }
        regularTrackCurve.gameObject.SetActive(false);
        creditsTrackCurve.gameObject.SetActive(true);
    }

    private SecretObstacle[] GetSecretObstaclesForCondition(SecretObstacleRaiseCondition condition)
    {
        switch (condition)
        {
            case SecretObstacleRaiseCondition.OuterFourPassengers:
                return obstaclesForOuterFourPassengers;
            case SecretObstacleRaiseCondition.FirstCarriageSlimed:
                return obstaclesForFirstCarriageSlimed;
            case SecretObstacleRaiseCondition.Other:
                return obstaclesForOther;
            default:
                // None maps to null, which both raise methods treat as nothing to raise.
                return null;
        }
    }

    private void InstantlyRaiseSecretObstaclesForCondition(SecretObstacleRaiseCondition condition)
    {
        var obstacles = GetSecretObstaclesForCondition(condition);
        if (obstacles == null)
        {
            return;
        }
        foreach (SecretObstacle obstacle in obstacles)
        {
            ActivateSecretObstacle(obstacle);
            // Snaps to the raised end state with no animation, for loads after the intro was
            // already shown.
            obstacle.ResetToRaised();
        }
    }

    private void RaiseSecretObstaclesForCondition(SecretObstacleRaiseCondition condition)
    {
        var obstacles = GetSecretObstaclesForCondition(condition);
        if (obstacles == null)
        {
            return;
        }
        foreach (SecretObstacle obstacle in obstacles)
        {
            ActivateSecretObstacle(obstacle);
            obstacle.Raise();
        }
    }

    private void ActivateSecretObstacle(SecretObstacle obstacle)
    {
        obstacle.gameObject.SetActive(true);
        // Direction and position are computed before SaveState, and the position is then used to
        // clear any track the obstacle now sits on.
        obstacle.direction = obstacle.CalculateDirection();
        obstacle.position = obstacle.CalculatePosition();
        obstacle.SaveState();
        level.Add(obstacle);
        level.RemoveAllTrackOverlapping(obstacle.position);
        activeObstacles.Add(obstacle);
    }

    private void OnStart()
    {
        // Cleared per run so that only this run's first boarding counts.
        firstPassengerBoarded = null;
    }

    private void OnPassengerBoarded(Passenger passenger, Carriage carriage)
    {
        // Keeps only the first boarding of the run; later ones are ignored.
        if (firstPassengerBoarded == null)
        {
            firstPassengerBoarded = passenger;
        }
    }

    /// <summary>
    /// Three cases: already fully completed does nothing; a shown four-monolith intro triggers the
    /// ending; otherwise the run's condition is recorded as the second condition if the
    /// two-monolith intro was shown, or as the first one if not.
    /// </summary>
    private void OnComplete()
    {
        if (progress.HasCompletedFinalLevelWithFourMonoliths())
        {
            return;
        }
        if (progress.HasShownIntroForFinalLevelFourMonoliths())
        {
            progress.CompletedFinalLevelWithFourMonoliths();
            progress.Save();
            // Holds back the simulator's outro until SecretEnding calls AllowOutro at its very
            // end.
            simulator.ProhibitOutro();
            ui.returnToLevelSelect.gameObject.SetActive(false);
            StartCoroutine(SecretEnding());
        }
        else
        {
            SecretObstacleRaiseCondition conditionMet = GetConditionMet();
            if (progress.HasShownIntroForFinalLevelTwoMonoliths())
            {
                progress.FinalLevelSecondConditionMet = conditionMet;
                progress.CompletedFinalLevelWithTwoMonoliths();
                progress.Save();
                float delayBetweenLows = 0f;
                foreach (SecretSolutionDisplay display in secretSolutionDisplays)
                {
                    // The pre-increment gives delays of 1, 2, 3 for three displays, so even the
                    // first display waits one unit.
                    display.Lower(++delayBetweenLows, simulator.stepsPerSecond);
                }
                simulator.MonolithsAreLowering();
                sounds.Play(sounds.monolith_lower, audio);
            }
            else
            {
                progress.FinalLevelFirstConditionMet = conditionMet;
                // The first condition is always saved, but obstacles rise right away only when the
                // two-monolith stage is unlocked and its intro is still due.
                if (progress.HasUnlockedFinalLevelTwoMonoliths() && progress.ShouldIntroFinalLevelTwoMonoliths())
                {
                    RaiseSecretObstaclesForCondition(conditionMet);
                    simulator.MonolithIsRising();
                    progress.ShowedIntroForFinalLevelTwoMonoliths();
                }
                progress.Save(); 
            }
        }
    }

    private SecretObstacleRaiseCondition GetConditionMet()
    {
        // Checked first, so a run whose first passenger is one of the outer four counts as that
        // even if the first carriage is also slimy. With no boarding, firstPassengerBoarded stays
        // null.
        if (outerFourPassengers.Contains(firstPassengerBoarded))
        {
            return SecretObstacleRaiseCondition.OuterFourPassengers;
        }
        else if (firstCarriage.Slimy)
        {
            return SecretObstacleRaiseCondition.FirstCarriageSlimed;
        }
        else
        {
            return SecretObstacleRaiseCondition.Other;
        }
    }

    private IEnumerator SecretEnding()
    {
        // Camera input is turned off so the player can't fight the scripted zoom to scale 0.75
        // centred on zero.
        autoSize.interactable = false;
        autoSize.ResetToScaleAndOffset(0.75f, Vector2.zero, durationForCameraZoom, DG.Tweening.Ease.InOutQuad);
        yield return new WaitForSeconds(delayBeforeSecretEnding);
        sounds.Play(sounds.secret_ending, audio);
        float cumulativeDelayBetweenLightingObstacles = 0f;
        foreach (SecretObstacle obstacle in activeObstacles)
        {
            obstacle.LightAndWarp(cumulativeDelayBetweenLightingObstacles);
            cumulativeDelayBetweenLightingObstacles += delayBetweenLightingObstacles;
        }
        // Example: three obstacles 0.5 apart light at 0, 0.5 and 1.0, leaving the total at 1.5;
        // with a gap of 1 before the displays and 0.25 between them, displays warp at 2.75, 3.0
        // and so on, since the step is added before each Warp.
        float cumulativeDelayBetweenWarpingDisplays = delayBetweenObstaclesAndDisplays + cumulativeDelayBetweenLightingObstacles;
        foreach (SecretSolutionDisplay display in secretSolutionDisplays)
        {
            cumulativeDelayBetweenWarpingDisplays += delayBetweenWarpingDisplays;
            display.Warp(cumulativeDelayBetweenWarpingDisplays);
        }
        // delayBeforeSecretEnding has already passed, so this waits out only the rest of the zoom,
        // and skips the wait when the zoom was shorter.
        float remainingZoomTime = durationForCameraZoom - delayBeforeSecretEnding;
        if (remainingZoomTime > 0f)
        {
            yield return new WaitForSeconds(remainingZoomTime);
        }
        Credits.warp = true;
        game.GoingToShowCredits();
        simulator.AllowOutro();
    }
}
