/*
 * Ties a level's scene to the main scene: Awake finds the FatController and hands its sounds and
 * level list to the simulator, Start begins the intro and announces the level, and Complete or
 * SecondaryComplete records progress under the scene's name. Exit announces the leaving, then
 * shows the credits if GoingToShowCredits was called, else the level select.
 */
using UnityEngine;

/// <summary>
/// Needs a FatController in the scene before it wakes, and a Progress with an open profile before a
/// level is completed.
/// </summary>
[RequireComponent(typeof(Level))]
[RequireComponent(typeof(Simulator))]
public class Game : MonoBehaviour
{
    public float introSeconds = 2;

    private FatController controller;
    private Level level;
    private Simulator simulator;
    private bool showCredits;

    public bool HasSecretSolution
    {
        get
        {
            foreach (Door door in level.GetPieces<Door>())
            {
                // One Secondary exit door is enough for the level to count as having a secret
                // solution.
                if (door.exitType == DoorExitType.Secondary) return true;
            }
            return false;
        }
    }

    private void Awake()
    {
        controller = FindObjectOfType<FatController>();
        level = GetComponent<Level>();
        simulator = GetComponent<Simulator>();
        simulator.sounds = controller.sounds;
        simulator.levels = controller.levels;
    }

    private void Start()
    {
        // Runs after Simulator.Start (added first through RequireComponent), which builds the trains.
        StartIntro(introSeconds);
        controller.onEnterLevel.Invoke();
    }

    public void StartIntro(float seconds)
    {
        // Seconds become whole simulation steps: 2 s at 10 steps per second gives 20 steps.
        simulator.StartIntro(Mathf.RoundToInt(seconds * simulator.stepsPerSecond));
    }

    public void Complete()
    {
        Progress progress = FindObjectOfType<Progress>();
        progress.CompleteLevel(gameObject.scene.name);
        progress.Save();
    }

    public void SecondaryComplete()
    {
        Progress progress = FindObjectOfType<Progress>();
        progress.CompleteLevel(gameObject.scene.name);
        progress.CompleteSecretSolution(gameObject.scene.name);
        progress.Save();
    }

    public void GoingToShowCredits()
    {
        simulator.GoingToShowCredits();
        showCredits = true;
    }

    public void Exit()
    {
        controller.onExitLevel.Invoke();
        if (showCredits) controller.ShowCredits();
        else controller.Continue();
    }
}
