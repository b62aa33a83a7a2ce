/*
 * Runs a grid-based train puzzle as a fixed-step simulation driven from Update. Accumulated time
 * is turned into whole steps, and each step advances every train's state machine according to the
 * current phase: intro, running or outro. Start groups each locomotive with the carriages behind
 * it. StartIntro brings trains in along a track curve, StartSimulation builds each train's path
 * and runs it, and StopSimulation restores every piece to its saved state. While running, stopped
 * trains pick up and drop off passengers, a train halting at a closed door completes or fails the
 * level, and completion leads into an outro that ends with game.Exit.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Level))]
public class Simulator : MonoBehaviour
{
    /// <summary>
    /// Serializable UnityEvent subclasses, so that the carriage and passenger events below can be
    /// wired in the Inspector with typed arguments.
    /// </summary>
    [System.Serializable] public class CarriageEvent:        UnityEvent<Carriage>                         {}
    [System.Serializable] public class PassengerCarriageEvent: UnityEvent<Passenger, Carriage>            {}
    [System.Serializable] public class PassengerHomeEvent:     UnityEvent<Passenger, Home>                  {}

    /// <summary>
    /// Simulation steps per second, also passed to piece animation calls such as Open, Board and
    /// Alight. Fast forward raises Time.timeScale instead of changing this value.
    /// </summary>
    public float stepsPerSecond = 5;
    public float fastForwardTimeScale = 3;

    /// <summary>
    /// Base outro progress that every train on a curve must reach before game.Exit is called. The
    /// three values below can only raise the threshold, through RaiseExitProgress.
    /// </summary>
    public int exitProgress = 5;
    public int exitProgressWhileLoweringMonoliths = 10;
    public int exitProgressWhileRaisingMonolith = 10;
    public int exitProgressBeforeShowingCredits = 10;

    [HideInInspector] public LevelDatabase levels;
    [HideInInspector] public Sounds sounds;

    new AudioSource audio;
    Level level;
    Game game;
    Music music;

    bool complete;
    bool exiting;
    bool failed;
    /// <summary>
    /// Shared by all trains. It is set once a stopped train has a step with no pickup or drop-off,
    /// and from then on no stopped train tries again until some train departs and clears it.
    /// </summary>
    bool failedToPickUpOrDropOff;
    bool fastForward;
    /// <summary>
    /// Set when StartSimulation is called during the intro; EndIntroIfReady then starts the run
    /// itself.
    /// </summary>
    bool startAfterIntro;
    /// <summary>
    /// time counts fractional steps since the phase began, and step is the last whole step
    /// executed, so time - step is the fraction used to interpolate transforms.
    /// </summary>
    int step;
    float time;
    SimulationState state;
    List<Train> trains;
    /// <summary>
    /// Cells where a pair of passengers has already bounced off a carriage during this run, so each
    /// cell bounces only once. StopSimulation clears it.
    /// </summary>
    HashSet<Vector2i> bounces;

    /// <summary>
    /// While set, a completed run stays in the Running phase instead of moving into the outro.
    /// </summary>
    bool outroProhibited;
    bool showCredits;

    int progressBeforeExit;
    /// <summary>
    /// Set once every passenger sits on a home; after that, Fail no longer reports failure.
    /// </summary>
    bool doorsOpen;

    [HideInInspector] internal Coroutine fadeMusicDuringIntro;


    // EVENTS

    public UnityEvent onStart;
    public UnityEvent onComplete;
    public UnityEvent onIntroComplete;

    public CarriageEvent         onCarriageSlimed;
    public PassengerCarriageEvent onPassengerBoarded;
    public PassengerHomeEvent     onPassengerAlighted;


    // PROPERTIES

    public bool Complete => complete;
    public bool Failed => failed;
    public bool FastForward
    {
        get { return fastForward; }
        set
        {
            fastForward = value;
            // While stopped, only the flag changes; StartSimulation applies the matching time
            // scale when the run begins.
            if (state != SimulationState.Stopped) Time.timeScale = (!fastForward) ? 1 : fastForwardTimeScale;
        }
    }
    /// <summary>
    /// Anything but the intro counts as ready, including the outro.
    /// </summary>
    public bool Ready => (state != SimulationState.Intro);
    public bool Running => (state == SimulationState.Running);
    public List<Train> Trains => trains;


    // WAKE

    protected void Awake()
    {
        audio = GetComponent<AudioSource>();
        level = GetComponent<Level>();
        game = GetComponent<Game>();
    }

    /// <summary>
    /// Resets the run flags each time the component is enabled. progressBeforeExit returns to the
    /// base exitProgress, which discards any raise made through RaiseExitProgress.
    /// </summary>
    protected void OnEnable()
    {
        trains = new List<Train>();
        bounces = new HashSet<Vector2i>();
        complete = false;
        doorsOpen = false;
        exiting = false;
        failed = false;
        failedToPickUpOrDropOff = false;
        startAfterIntro = false;
        outroProhibited = false;
        progressBeforeExit = exitProgress;
        state = SimulationState.Stopped;
    }

    protected void Start()
    {
        music = FindObjectOfType<Music>();

        // Groups each locomotive with the carriages chained behind it by walking back along the
        // track.
        foreach (Locomotive locomotive in level.GetPieces<Locomotive>())
        {
            List<Carriage> carriages = new List<Carriage>();

            Vector2i position = locomotive.position;
            Vector2i direction = locomotive.direction;
            // The track's other connection, negated, points from the cell behind toward this one,
            // so subtracting it steps backward. Carriages are therefore added front to back, and
            // the walk stops at the first cell without a carriage or after 100 carriages.
            for (int i = 0; i < 100; i++)
            {
                Track track = level.GetPieceAt<Track>(position);
                direction = -track.GetOtherConnection(direction);
                position -= direction;
                Carriage carriage = level.GetPieceAt<Carriage>(position);
                if (carriage == null) break;
                carriages.Add(carriage);
            }

            trains.Add(new Train(locomotive, carriages));
        }
    }


    // UPDATE

    protected void Update()
    {
        // Nothing advances and no transforms are touched while stopped.
        if (state == SimulationState.Stopped) return;

        // Time.deltaTime is scaled by Time.timeScale, so fast forward also speeds up stepping.
        // Example: at 5 steps per second, with time at 0.9 and a 0.5 s frame, time becomes 3.4 and
        // steps 1 to 3 all run in this frame.
        time += Time.deltaTime * stepsPerSecond;

        int targetStep = Mathf.FloorToInt(time);
        while (targetStep > step)
        {
            ++step;

            foreach (Train train in trains)
            {
                StepTrain(train);
            }
        }

        // The phase checks run after the steps, so a phase change is already in effect when the
        // transforms below are positioned.
        EndIntroIfReady();
        StartOutroIfReady();
        EndOutroIfReady();

        foreach (Train train in trains)
        {
            UpdateTrainTransform(train);
        }
    }

    /// <summary>
    /// Runs through Invoke a few steps after the last passenger reaches a home. It opens only the
    /// inner exit doors but turns every door's lights green.
    /// </summary>
    void DoOpenDoors()
    {
        foreach (Door door in level.GetPieces<Door>())
        {
            if (door.Type == DoorType.InnerExit) door.Open(1);
        }
        foreach (Door door in level.GetPieces<Door>())
        {
            door.ShowGreenLights();
        }
    }

    /// <summary>
    /// The level counts as complete only when every train has come to rest in Stopped_2 with its
    /// locomotive on a position that level.IsValid rejects, and every passenger stands on a home.
    /// With no trains, only the passenger check applies.
    /// </summary>
    bool CalculateComplete()
    {
        foreach (Train train in trains)
        {
            if (train.state != TrainState.Stopped_2) return false;
            if (level.IsValid(train.locomotive.position))return false;
        }

        return AllPassengersOnHomes();
    }

    bool AllPassengersOnHomes()
    {
        foreach (Passenger passenger in level.GetPieces<Passenger>())
        {
            // A missing Unity object converts to false, so any passenger whose cell holds no home
            // fails the check.
            if (level.GetPieceAt<Home>(passenger.position) == false) return false;
        }

        return true;
    }


    // UPDATE TRAINS

    void StepTrain(Train train)
    {
        // Routes one step to the state machine of the current phase; nothing happens while
        // Stopped.
        switch (state)
        {
            case SimulationState.Running:
                StepTrainRunning(train);
                break;
            case SimulationState.Intro:
                StepTrainIntro(train);
                break;
            case SimulationState.Outro:
                StepTrainOutro(train);
                break;
        }
    }

    /// <summary>
    /// A departure runs Starting_1 (idle), then Starting_2 or Moving (one cell per step). A stop
    /// runs Stopping_1 (idle) and Stopping_2 (one last cell), after which Stopped_1 and Stopped_2
    /// alternate while passengers are exchanged. The StartingAndStopping states cover a departure
    /// that must halt after a single cell.
    /// </summary>
    void StepTrainRunning(Train train)
    {
        switch (train.state)
        {
            case TrainState.Starting_1:
                train.state = TrainState.Starting_2;
                break;

            case TrainState.Starting_2:
            case TrainState.Moving:
                ++train.progress;
                UpdateTrainPieces(train);
                CloseDoorBehindTrain(train);
                // The stop is decided one cell early because Stopping_2 still advances once more,
                // so ShouldTrainStop judges the cell the train will rest on. Reaching index
                // path.Length - 1 also triggers a stop.
                if (ShouldTrainStop(train) || train.progress == train.path.Length - 1)
                {
                    train.state = TrainState.Stopping_1;
                    train.locomotive.audio.Stop();
                    sounds.Play(sounds.train_stopping, train.locomotive.audio);
                }
                else
                {
                    train.state = TrainState.Moving;
                }
                break;

            case TrainState.Stopping_1:
                train.state = TrainState.Stopping_2;
                break;

            case TrainState.Stopping_2:
                ++train.progress;
                UpdateTrainPieces(train);
                train.state = TrainState.Stopped_1;
                // Passengers are exchanged in the same step in which the train comes to rest.
                PickUpAndDropOff(train);
                break;

            case TrainState.StartingAndStopping_1:
                train.state = TrainState.StartingAndStopping_2;
                train.locomotive.audio.Stop();
                sounds.Play(sounds.train_stopping, train.locomotive.audio);
                CloseDoorBehindTrain(train);
                break;

            case TrainState.StartingAndStopping_2:
                train.state = TrainState.StartingAndStopping_3;
                break;

            case TrainState.StartingAndStopping_3:
                ++train.progress;
                UpdateTrainPieces(train);
                train.state = TrainState.Stopped_1;
                PickUpAndDropOff(train);
                break;

            case TrainState.Stopped_1:
                train.state = TrainState.Stopped_2;
                break;

            case TrainState.Stopped_2:
                // A successful exchange sends the train back through Stopped_1, so it waits
                // another step and tries again. Only a step with nothing to exchange moves on to
                // the door check or a departure.
                if (failedToPickUpOrDropOff == false && PickUpAndDropOff(train))
                {
                    train.state = TrainState.Stopped_1;
                }
                else
                {
                    failedToPickUpOrDropOff = true;

                    if (train.progress < train.path.Length)
                    {
                        // The cell directly ahead of the locomotive decides between departing and
                        // ending the attempt.
                        Door door = level.GetPieceAt<Door>(train.path.GetPosition(train.progress + 1));

                        // A closed door ahead ends the run: it either completes the level or fails
                        // it once. When Fail returns false, the train just stays in Stopped_2.
                        if (door && door.IsOpen() == false)
                        {
                            if (complete == false)
                            {
                                complete = CalculateComplete();
                                if (complete)
                                {
                                    onComplete.Invoke();
                                    sounds.Play(sounds.level_complete, audio);
                                    // The exit type of the door decides which completion the game
                                    // records.
                                    if (door.exitType == DoorExitType.Primary) game.Complete();
                                    else if (door.exitType == DoorExitType.Secondary) game.SecondaryComplete();
                                }
                                else if (Fail())
                                {
                                    door.Flash();

                                    Vector2i position = door.position;
                                    // Searches up to 10 cells back from the inner door, against
                                    // its facing direction, for the matching outer exit door so
                                    // that it flashes as well.
                                    for (int i = 0; i < 10; i++)
                                    {
                                        position -= door.direction;
                                        Door outerExit = level.GetPieceAt<Door>(position);
                                        if (outerExit && outerExit.Type == DoorType.OuterExit)
                                        {
                                            outerExit.Flash();
                                            break;
                                        }
                                    }

                                    sounds.Play(sounds.level_failed, audio);
                                    train.locomotive.driver.Driving = false;
                                }
                            }
                        }
                        else
                        {
                            // The same stop test as while moving, so a departure that must halt
                            // one cell later goes straight into the StartingAndStopping sequence.
                            if (ShouldTrainStop(train) || train.progress == train.path.Length - 1)
                            {
                                train.state = TrainState.StartingAndStopping_1;
                            }
                            else
                            {
                                train.state = TrainState.Starting_1;
                                train.locomotive.driver.Driving = true;
                            }

                            failedToPickUpOrDropOff = false;
                            sounds.Play(sounds.train_starting, train.locomotive.audio);
                            sounds.Loop(sounds.train_going, train.locomotive.audio, false);
                        }
                    }
                    else
                    {
                        // The train has run out of path. Fail plays the interrupted sound only the
                        // first time, and the driver keeps driving while credits are pending.
                        if (Fail()) sounds.Play(sounds.train_interrupted, train.locomotive.audio);
                        if (showCredits == false) train.locomotive.driver.Driving = false;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Reports failure at most once per run, and never after doorsOpen is set. Callers use the
    /// result so that failure feedback plays only once.
    /// </summary>
    bool Fail()
    {
        if (failed == false && doorsOpen == false)
        {
            failed = true;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Intro version of the same state machine. Progress starts at -length and counts up along the
    /// curve. The outer entry door opens at progress -2. If an inner entry door exists, it halts
    /// the train at curveDistance plus the carriage count, with one more advance in Stopping_2.
    /// Stopped trains then alternate between Stopped_1 and Stopped_2 until EndIntroIfReady ends the
    /// intro.
    /// </summary>
    void StepTrainIntro(Train train)
    {
        switch (train.state)
        {
            case TrainState.Starting_1:
                train.state = TrainState.Starting_2;
                break;

            case TrainState.Starting_2:
            case TrainState.Moving:
                ++train.progress;

                if (train.progress == -2)
                {
                    Door door = FindDoorFromTrackCurve(train.curve, DoorType.OuterEntry);
                    if (door) door.Open(1);
                }
                else if (train.progress ==  train.curveDistance + train.carriages.Count)
                {
                    // When no inner entry door is found, the train keeps moving past this point.
                    Door door = FindDoorFromTrackCurve(train.curve, DoorType.InnerEntry);

                    if (door)
                    {
                        train.state = TrainState.Stopping_1;
                        train.locomotive.audio.Stop();
                        sounds.Play(sounds.train_stopping, train.locomotive.audio);

                        Door outerDoor = FindDoorFromTrackCurve(train.curve, DoorType.OuterEntry);
                        // The outer entry door opened at progress -2 closes again once the train
                        // is inside.
                        if (outerDoor) outerDoor.Close(1);
                    }
                    else
                    {
                        train.state = TrainState.Moving;
                    }
                }
                else
                {
                    train.state = TrainState.Moving;
                }
                break;

            case TrainState.Stopping_1:
                train.state = TrainState.Stopping_2;
                break;

            case TrainState.Stopping_2:
                ++train.progress;
                train.state = TrainState.Stopped_1;
                train.locomotive.driver.Driving= false;
                break;

            case TrainState.Stopped_1:
                train.state = TrainState.Stopped_2;
                break;

            case TrainState.Stopped_2:
                train.state = TrainState.Stopped_1;
                break;
        }
    }

    /// <summary>
    /// Starts one cell beyond the curve's anchor, against curve.direction, and follows connected
    /// track for up to 20 cells, returning the first door of the requested type. A cell with
    /// neither that door nor track ends the search with null.
    /// </summary>
    Door FindDoorFromTrackCurve(TrackCurve curve, DoorType type)
    {
        Vector2i direction = -curve.direction;
        Vector2i position = curve.position + direction;

        for (int i = 0; i < 20; i++)
        {
            Door door = level.GetPieceAt<Door>(position);

            if (door && door.Type == type)
            {
                return door;
            }

            Track track = level.GetPieceAt<Track>(position);

            if (track == null)
            {
                break;
            }

            // Each track is left through the connection other than the one the walk entered by.
            direction = track.GetOtherConnection(-direction);
            position += direction;
        }

        return null;
    }
    void StepTrainOutro(Train train)
    {
        // Only trains that found a curve in StartOutroIfReady take part in the outro.
        if (!train.curve) return;

        switch (train.state)
        {
            case TrainState.Starting_1:
                train.state = TrainState.Starting_2;
                break;

            case TrainState.Starting_2:
            case TrainState.Moving:
                ++train.progress;

                // Once progress passes floor(curve.Length) - 1, each pass from Stopped_2 through
                // Starting_1 and back to Stopped_2 takes six steps and adds two to progress. Each
                // Stopped_2 opens the outer exit door again, and this repeats until
                // EndOutroIfReady exits.
                if (train.progress > Mathf.FloorToInt(train.curve.Length) - 1)
                {
                    train.state = TrainState.Stopping_1;
                    train.locomotive.audio.Stop();
                    sounds.Play(sounds.train_stopping, train.locomotive.audio);
                }
                else
                {
                    train.state = TrainState.Moving;
                }
                break;

            case TrainState.Stopping_1:
                train.state = TrainState.Stopping_2;
                break;

            case TrainState.Stopping_2:
                ++train.progress;
                train.state = TrainState.Stopped_1;
                train.locomotive.driver.Driving= false;
                break;

            case TrainState.Stopped_1:
                train.state = TrainState.Stopped_2;
                break;

            case TrainState.Stopped_2:
                Door door = FindDoorFromTrackCurve(train.curve, DoorType.OuterExit);
                if (door) door.Open(1);
                train.state = TrainState.Starting_1;
                train.locomotive.driver.Driving = true;
                break;
        }
    }

    /// <summary>
    /// Called right after an advance, so train.progress is the locomotive's cell and each piece
    /// will rest one cell further on. The train stops for a closed door two cells ahead of the
    /// locomotive. For each carriage it also checks the cell the carriage will rest on: progress
    /// starts at train.progress, one ahead of the first carriage's current index, and drops by one
    /// per carriage.
    /// </summary>
    bool ShouldTrainStop(Train train)
    {
        bool stop = false;

        Door door = level.GetPieceAt<Door>(train.path.GetPosition(train.progress + 2));
        if (door && !door.IsOpen()) stop = true;

        int progress = train.progress;
        foreach (Carriage carriage in train.carriages)
        {
            Vector2i position = train.path.GetPosition(progress);
            // Occupancy is read at the carriage's current cell, while homes and waiting passengers
            // are looked up around its next cell.
            Passenger passenger = level.GetPieceAt<Passenger>(carriage.position);

            if (passenger)
            {
                Home home = GetAdjacentEmptyHome(position, passenger.color);
                if (home)
                {
                    // The check has side effects: a matching home is tinted and starts opening as
                    // the train decides to stop beside it.
                    home.SetColor(passenger.color);
                    home.Open(stepsPerSecond);
                    stop = true;
                }
            }
            else
            {
                // Passengers already in a carriage or standing on a home are not waiting to board.
                List<Passenger> blockers = new List<Passenger>();
                foreach (Passenger adjacentPassenger in level.GetPiecesAdjacentTo<Passenger>(position))
                {
                    if (level.GetPieceAt<Carriage>(adjacentPassenger.position)) continue;
                    if (level.GetPieceAt<Home>(adjacentPassenger.position)) continue;
                    blockers.Add(adjacentPassenger);
                }
                // One waiting neighbour stops the train. Two stop it only if they have not yet
                // bounced at that cell, and more than two never do.
                if (blockers.Count == 1 || (blockers.Count == 2 && !bounces.Contains(position)))
                {
                    stop = true;
                    foreach (Passenger blocker in blockers)
                    {
                        // Turns each waiting passenger to face the cell the carriage will occupy.
                        blocker.direction = position - blocker.position;
                        blocker.TurnToFaceDirection(stepsPerSecond);
                    }
                }
            }

            progress--;
        }

        return stop;
    }

    /// <summary>
    /// Handles every carriage of a stopped train in order and returns whether anything happened,
    /// which keeps the train waiting another round. Occupied carriages try to drop off, and empty
    /// ones try to take one waiting neighbour.
    /// </summary>
    bool PickUpAndDropOff(Train train)
    {
        bool pickedUpOrDroppedOff = false;

        foreach (Carriage carriage in train.carriages)
        {
            Passenger passenger = level.GetPieceAt<Passenger>(carriage.position);

            if (passenger)
            {
                // DROP OFF

                Home home = GetAdjacentEmptyHome(carriage.position, passenger.color);
                if (home)
                {
                    // The passenger moves onto the home cell and faces the direction it stepped.
                    passenger.direction = home.position - passenger.position;
                    passenger.position = home.position;
                    passenger.Alight(home, stepsPerSecond);
                    carriage.Alighted(stepsPerSecond);

                    // When the last passenger lands, the doors open after three steps' worth of
                    // seconds, for example 0.6 s at 5 steps per second. Invoke delays follow
                    // Time.timeScale, so fast forward shortens the wait.
                    if (doorsOpen == false && AllPassengersOnHomes())
                    {
                        doorsOpen = true;
                        Invoke("DoOpenDoors", 3f / stepsPerSecond);
                    }

                    onPassengerAlighted.Invoke(passenger, home);
                    pickedUpOrDroppedOff = true;
                }
            }
            else
            {
                // PICK UP

                Passenger blocker = null;

                // A slimy carriage refuses clean passengers, who turn to the camera instead.
                // Otherwise the first candidate is kept, a second candidate on the exact opposite
                // side makes both bounce, and a candidate in the cell directly behind the carriage
                // replaces the kept one.
                foreach (Passenger adjacentPassenger in level.GetPiecesAdjacentTo<Passenger>(carriage.position))
                {
                    if (level.GetPieceAt<Carriage>(adjacentPassenger.position)) continue;
                    if (level.GetPieceAt<Home>(adjacentPassenger.position)) continue;

                    if (carriage.Slimy && !adjacentPassenger.slimy)
                    {
                        if (!adjacentPassenger.Turning)
                        {
                            adjacentPassenger.TurnToFaceCamera(stepsPerSecond);
                        }
                    }
                    else if (blocker == false)
                    {
                        blocker = adjacentPassenger;
                    }
                    else if (carriage.position - blocker.position == adjacentPassenger.position - carriage.position)
                    {
                        // Example: a carriage at (2,2) with candidates at (2,1) and (2,3) gives
                        // (0,1) on both sides of the test. A bounce counts as activity, and the
                        // kept slot is emptied so neither passenger boards, though a later
                        // neighbour can still fill it.
                        if (bounces.Contains(carriage.position) == false)
                        {
                            blocker.Bounce(carriage, stepsPerSecond);
                            adjacentPassenger.Bounce(carriage, stepsPerSecond);
                            bounces.Add(carriage.position);
                            pickedUpOrDroppedOff = true;
                        }
                        blocker = null;
                    }
                    else if (carriage.position - adjacentPassenger.position == carriage.direction)
                    {
                        // carriage.direction points along the direction of travel, so this
                        // neighbour stands in the cell the carriage has just left.
                        blocker = adjacentPassenger;
                    }
                }

                if (blocker)
                {
                    // The passenger's grid position moves into the carriage at once, and the
                    // animation follows.
                    blocker.position = carriage.position;
                    Home home = GetAdjacentEmptyHome(carriage.position, blocker.color);
                    if (home)
                    {
                        // If a home fits from this cell, the passenger boards facing away from it,
                        // and the home is tinted and starts opening.
                        blocker.Board(carriage, stepsPerSecond, Quaternion.LookRotation(
                            carriage.position.ToVector3() - home.position.ToVector3(),
                            Vector3.up));
                        home.SetColor(blocker.color);
                        home.Open(stepsPerSecond);
                    }
                    else
                    {
                        blocker.Board(carriage, stepsPerSecond, null);
                        carriage.Boarded(stepsPerSecond);
                    }

                    // A slimy passenger slimes the carriage, which then refuses clean passengers
                    // in later rounds.
                    if (blocker.slimy)
                    {
                        carriage.Slimed(stepsPerSecond);
                        onCarriageSlimed.Invoke(carriage);
                    }

                    onPassengerBoarded.Invoke(blocker, carriage);
                    pickedUpOrDroppedOff = true;
                }
            }
        }

        return pickedUpOrDroppedOff;
    }

    /// <summary>
    /// Among empty neighbouring homes of the passenger's colour or Wildcard, an exact colour beats
    /// Wildcard, and within the same colour a higher priority wins. Ties keep the first home found,
    /// and null is returned when none qualify.
    /// </summary>
    Home GetAdjacentEmptyHome(Vector2i position, PassengerColor color)
    {
        Home bestHome = null;

        foreach (Home home in level.GetPiecesAdjacentTo<Home>(position))
        {
            if (level.GetPieceAt<Passenger>(home.position)) continue;

            if (home.color == color || home.color == PassengerColor.Wildcard)
            {
                if (bestHome == false ||
                    (home.color == color && bestHome.color != color) ||
                    (home.priority > bestHome.priority && home.color == bestHome.color))
                {
                    bestHome = home;
                }
            }
        }

        return bestHome;
    }


    // UPDATE TRACK PIECES

    void UpdateTrainPieces(Train train)
    {
        // Places the locomotive at progress and each carriage one index further back, carrying any
        // passenger inside along. The passenger is looked up before its carriage moves because the
        // lookup is by cell.
        int progress = train.progress;

        UpdateTrainPiece(train, train.locomotive, progress);

        Door door = level.GetPieceAt<Door>(train.locomotive.position);
        if (door && door.Type == DoorType.InnerExit)
        {
            // When the locomotive enters an inner exit door, the level ambience and overlay fade
            // out.
            music.FadeOut(music.ambience, sounds.ambienceFadeOutDuration);
            music.FadeOut(music.overlay,  sounds.ambienceFadeOutDuration);
        }

        foreach (Carriage carriage in train.carriages)
        {
            --progress;

            Passenger passenger = level.GetPieceAt<Passenger>(carriage.position);
            UpdateTrainPiece(train, carriage, progress);

            if (passenger)
            {
                passenger.position  = carriage.position;
                passenger.direction = carriage.direction;
            }
        }
    }

    void UpdateTrainPiece(Train train, Piece piece, float distance)
    {
        piece.position  = train.path.GetPosition(distance);
        piece.direction = train.path.GetDirection(distance);
    }


    // UPDATE TRANSFORMS

    void UpdateTrainTransform(Train train)
    {
        // time - step lies in [0, 1). GetDistanceOffset maps that fraction to an extra distance
        // added to whole-step progress, which is how pieces are placed between grid steps.
        float distance = train.progress + train.GetDistanceOffset(time - step);

        switch (state)
        {
            case SimulationState.Running:
                train.UpdateTransformFromPath(distance);
                PlayWormholeSoundIfNecessary(train, distance);
                break;
            case SimulationState.Intro:
                // Intro progress is negative, so negating it gives the distance along the curve.
                // Sampling half a cell either side gives the heading, and subtracting the later
                // sample from the earlier one makes pieces face their direction of travel. Each
                // piece is also lowered 0.3 along its own up axis.
                if (train.curve)
                {
                    train.locomotive.transform.rotation = Quaternion.LookRotation(
                            GetPositionAlongCurve(train.curve, -distance - 0.5f) -
                            GetPositionAlongCurve(train.curve, -distance + 0.5f),
                        Vector3.up);
                    train.locomotive.transform.position = GetPositionAlongCurve(
                        train.curve, -distance) - train.locomotive.transform.up * 0.3f;

                    foreach (Carriage carriage in train.carriages)
                    {
                        --distance;

                        carriage.transform.rotation = Quaternion.LookRotation(
                                GetPositionAlongCurve(train.curve, -distance - 0.5f) -
                                GetPositionAlongCurve(train.curve, -distance + 0.5f),
                            Vector3.up);
                        carriage.transform.position = GetPositionAlongCurve(
                            train.curve, -distance) - carriage.transform.up * 0.3f;
                    }
                }
                break;
            case SimulationState.Outro:
                // Outro progress grows along the curve directly, so the heading samples are the
                // reverse of the intro's.
                if (train.curve)
                {
                    train.locomotive.transform.rotation = Quaternion.LookRotation(
                            GetPositionAlongCurve(train.curve, distance + 0.5f) -
                            GetPositionAlongCurve(train.curve, distance - 0.5f),
                        Vector3.up);
                    train.locomotive.transform.position = GetPositionAlongCurve(
                        train.curve, distance) - train.locomotive.transform.up * 0.3f;

                    foreach (Carriage carriage in train.carriages)
                    {
                        --distance;

                        carriage.transform.rotation = Quaternion.LookRotation(
                                GetPositionAlongCurve(train.curve, distance + 0.5f) -
                                GetPositionAlongCurve(train.curve, distance - 0.5f),
                            Vector3.up);
                        carriage.transform.position = GetPositionAlongCurve(
                            train.curve, distance) - carriage.transform.up * 0.3f;
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Checks the locomotive at distance and each carriage one cell further back.
    /// </summary>
    void PlayWormholeSoundIfNecessary(Train train, float distance)
    {
        PlayWormholeSoundForPieceIfNecessary(train, train.locomotive, distance);

        foreach (Carriage carriage in train.carriages)
        {
            --distance;
            PlayWormholeSoundForPieceIfNecessary(train, carriage, distance);
        }
    }

    void PlayWormholeSoundForPieceIfNecessary(Train train, Piece piece, float distance)
    {
        // The previous frame's distance is rebuilt from this frame's delta. The sound plays in the
        // frame where the cell one ahead stops being the wormhole the piece now stands on, so it
        // sounds once per piece at each wormhole.
        float previousDistance = distance - Time.deltaTime * stepsPerSecond;

        Wormhole wormhole = level.GetPieceAt<Wormhole>(train.path.GetPosition(distance));
        Wormhole wormholeAhead = level.GetPieceAt<Wormhole>(train.path.GetPosition(distance + 1));
        Wormhole previousWormholeAhead = level.GetPieceAt<Wormhole>(train.path.GetPosition(previousDistance + 1));

        if (wormhole && !wormholeAhead && wormhole == previousWormholeAhead)
        {
            sounds.Play(sounds.train_moving_into_wormhole, piece.audio);
        }
    }

    /// <summary>
    /// Below -0.5, the point lies on straight track before the curve: the method walks whole tracks
    /// from the cell next to the curve and interpolates within the last one. Example: -2.3 becomes
    /// -1.3, steps = -floor(-0.8) = 1, so one track is passed and the point sits 0.3 along the
    /// next. Otherwise the spline is sampled at (distance + 0.5) / Length, so -0.5 maps to the
    /// spline's start.
    /// </summary>
    Vector3 GetPositionAlongCurve(TrackCurve curve, float distance)
    {
        if (distance < -0.5f)
        {
            distance++;

            Vector2i direction = -curve.direction;
            Vector2i position = curve.position + direction;

            int steps = -Mathf.FloorToInt(distance + 0.5f);
            for (int i = 0; i < steps; i++)
            {
                Track track = level.GetPieceAt<Track>(position);
                direction = track.GetOtherConnection(-direction);
                position += direction;
            }

            Track inboundTrack = level.GetPieceAt<Track>(position);
            float distanceAlongTrack = -(steps + distance);
            Vector3 localPositionAlongTrack = inboundTrack.GetPositionAlong(inboundTrack.GetOtherConnection(-direction), distanceAlongTrack);
            Vector3 positionAlongTrack = inboundTrack.transform.parent.TransformPoint(localPositionAlongTrack);
            // The straight-track point is lifted 0.3, which the callers' 0.3 drop along the
            // piece's up axis offsets.
            return positionAlongTrack + Vector3.up * 0.3f;
        }

        return curve.spline.GetPoint((distance + 0.5f) / curve.Length);
    }

    /// <summary>
    /// Closes any door under the backmost piece, which is the locomotive when the train has no
    /// carriages.
    /// </summary>
    void CloseDoorBehindTrain(Train train)
    {
        Piece backmostPiece = train.carriages.Count == 0 ? train.locomotive : train.carriages[train.carriages.Count - 1];
        Door door = level.GetPieceAt<Door>(backmostPiece.position);
        if (door) door.Close(1);
    }


    // PUBLIC FUNCTIONS

    public bool CanATrainMove()
    {
        // Returns true as soon as one locomotive qualifies, and false when there are none.
        foreach (Locomotive locomotive in level.GetPieces<Locomotive>())
        {
            Vector2i position  = locomotive.position;
            Vector2i direction = locomotive.direction;

            // A locomotive can move when the cell two ahead holds a full track; else the next one
            // is tried.
            position += direction*2;
            Track track = level.GetPieceAt<Track>(position);
            if (!track || track.type == TrackType.Partial) continue;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Does nothing unless stopped. Pieces save their state here and again in StartSimulation, and
    /// StopSimulation restores the latest save. length is the number of cells each train travels
    /// in; it is shared by all trains and capped so that every train's carriages still fit on its
    /// curve.
    /// </summary>
    public bool StartIntro(int length)
    {
        if (state != SimulationState.Stopped) return false;

        state = SimulationState.Intro;

        complete = false;
        doorsOpen = false;
        exiting = false;
        failed = false;

        step = 0;
        time = 0;

        foreach (Door door in level.GetPieces<Door>())
        {
            door.ResetToClosed();
        }

        foreach (Piece piece in level.GetPieces())
        {
            piece.SaveState();
        }


        foreach (Train train in trains)
        {
            Piece backmostPiece;

            if (train.carriages.Count == 0)
            {
                backmostPiece = train.locomotive;
            }
            else
            {
                backmostPiece = train.carriages[train.carriages.Count - 1];
            }

            Vector2i direction = backmostPiece.direction;
            Vector2i position = backmostPiece.position - direction;

            int curveDistance = 0;
            TrackCurve curve = null;

            // Looks behind the backmost piece for a track curve within three cells, with
            // curveDistance counting the tracks passed on the way. A train without a curve stays
            // in place for the intro.
            for (int i = 0; i < 3; i++)
            {
                Track track = level.GetPieceAt<Track>(position);

                if (track)
                {
                    direction = -track.GetOtherConnection(direction);
                    position  -= direction;
                    continue;
                }

                curve = level.GetPieceAt<TrackCurve>(position);
                curveDistance = i;
                break;
            }

            if (curve)
            {
                train.curve = curve;
                train.curveDistance = curveDistance;
                // Example: a curve of length 12.7 with 3 carriages allows 9, so a requested length
                // of 15 becomes 9 for every train.
                int distance = Mathf.FloorToInt(train.curve.Length) - train.carriages.Count;
                if (distance < length) length = distance;
            }
        }

        foreach (Train train in trains)
        {
            if (train.curve)
            {
                // Curve trains start length cells back along the curve. Other trains sit at
                // carriages.Count, the same starting value that StartSimulation uses.
                train.progress = -length;
                train.state = TrainState.Moving;
                train.locomotive.driver.Driving = true;
            }
            else
            {
                train.progress = train.carriages.Count;
            }
        }

        if (trains.Count > 0)
        {
            // Only the first train drives the music fade.
            fadeMusicDuringIntro = StartCoroutine(FadeMusicDuringIntro(trains[0], length));
        }

        return true;
    }
    /// <summary>
    /// Sets the menu music volume to the share of the intro still remaining; for example, distance
    /// -4 in a 10-cell intro gives 0.4. The menu music stops once the first train reaches distance
    /// 0. Then, whether the loop broke or the intro ended, the level ambience loop starts with a
    /// fade-in.
    /// </summary>
    IEnumerator FadeMusicDuringIntro(Train train, float introLength)
    {
        while (state == SimulationState.Intro)
        {
            float distance = train.progress + train.GetDistanceOffset(time - step);
            if (distance < 0)
            {
                float amount = Mathf.Clamp01(-distance / introLength);
                music.menu.Volume = amount;
            }
            else
            {
                music.menu.audio.Stop();
                break;
            }
            yield return null;
        }

        // The ambience track is chosen from the scene's index in the level database, and levels
        // with a secret solution use the monolith ambience instead.
        int index = levels.GetIndexByFilename(gameObject.scene.name);
        Sounds.SoundsEntry ambience = sounds.music_level_ambience[levels.GetAmbienceIndex(index, true)];
        if (game.HasSecretSolution) ambience = sounds.music_monolith_ambience;
        sounds.Loop(ambience, music.ambience.audio, true);
        music.FadeIn(music.ambience, sounds.ambienceFadeInDuration);
    }

    void EndIntroIfReady()
    {
        // Every train must have positive progress and be in Stopped_2 in the same step. Curves are
        // then cleared, so that only curves found later by StartOutroIfReady count in the outro.
        if (state != SimulationState.Intro) return;

        foreach (Train train in trains)
        {
            if (train.progress <= 0 || train.state != TrainState.Stopped_2) return;
        }

        foreach (Train train in trains)
        {
            train.curve = null;
        }

        foreach (Door door in level.GetPieces<Door>())
        {
            if (door.Type == DoorType.InnerEntry) door.Open(1);
        }

        state = SimulationState.Stopped;
        onIntroComplete.Invoke();

        if (startAfterIntro) StartSimulation();
    }

    void StartOutroIfReady()
    {
        // Starts the outro only from a completed run that is not being held back.
        if (state != SimulationState.Running) return;
        if (!complete) return;
        if (outroProhibited) return;

        state = SimulationState.Outro;

        step = 0;
        time = 0;

        foreach (Train train in trains)
        {
            Vector2i direction = train.locomotive.direction;
            Vector2i position  = train.locomotive.position + direction;

            // Looks up to three cells ahead of the locomotive for a curve. Progress becomes
            // -(tracks passed + 1), for example -2 after one track, so the train first crosses
            // those cells. Trains with no curve in range stay out of the outro.
            for (int i = 0; i < 3; i++)
            {
                Track track = level.GetPieceAt<Track>(position);

                if (track)
                {
                    direction = track.GetOtherConnection(-direction);
                    position  += direction;
                    continue;
                }

                train.curve = level.GetPieceAt<TrackCurve>(position);
                train.progress = -i - 1;
                break;
            }
        }

        // The menu music fades in over the outro's expected length plus one second. With
        // progressBeforeExit at 5 and 5 steps per second, that is 1 + 8 / 5 = 2.6 s.
        int outroSteps = progressBeforeExit + 3;
        sounds.Loop(sounds.music_menu, music.menu.audio, true);
        music.FadeIn(music.menu, 1 + outroSteps / stepsPerSecond);
    }

    void EndOutroIfReady()
    {
        // Exits once every train that has a curve reaches progressBeforeExit, and on the first
        // outro frame when no train has one. The exiting flag limits game.Exit to a single call.
        if (state != SimulationState.Outro) return;
        if (exiting) return;

        foreach (Train train in trains)
        {
            if (!train.curve) continue;
            if (train.progress < progressBeforeExit) return;
        }

        exiting = true;
        game.Exit();
    }

    public bool StartSimulation()
    {
        // During the intro, the start is only queued for EndIntroIfReady.
        if (state == SimulationState.Intro)
        {
            startAfterIntro = true;
            sounds.Play(sounds.button_click, audio);
            return true;
        }
        if (state != SimulationState.Stopped) return false;

        state = SimulationState.Running;

        failedToPickUpOrDropOff = false;

        step = 0;
        time = 0;

        Time.timeScale = (!fastForward) ? 1 : fastForwardTimeScale;

        foreach (Piece piece in level.GetPieces())
        {
            piece.SaveState();
        }

        // Each path starts at the backmost piece's cell. With the locomotive at index
        // carriages.Count, the carriages fill the indices below it down to 0.
        foreach (Train train in trains)
        {
            Piece backmostPiece;

            if (train.carriages.Count == 0)
            {
                backmostPiece = train.locomotive;
            }
            else
            {
                backmostPiece = train.carriages[train.carriages.Count - 1];
            }

            Vector2i position  = backmostPiece.position;
            Vector2i direction = backmostPiece.direction;

            List<Piece> path = new List<Piece>();

            // Follows connected track for up to 1000 cells and ends at a missing or partial track.
            // A wormhole with a twin is recorded as one path entry, and the walk resumes on the
            // cell just past the twin in the same direction.
            for (int i = 0; i < 1000; i++)
            {
                Wormhole wormhole = level.GetPieceAt<Wormhole>(position);
                if (wormhole)
                {
                    Wormhole twin = wormhole.Twin;
                    if (twin)
                    {
                        path.Add(wormhole);
                        position = twin.position + direction;
                    }
                }

                Track track = level.GetPieceAt<Track>(position);
                if (!track || track.type == TrackType.Partial) break;

                path.Add(track);
                direction = track.GetOtherConnection(-direction);
                position += direction;
            }

            train.path = new TrainPath(path);
            train.progress = train.carriages.Count;
            train.state = TrainState.Stopped_2;

            // One step runs at once from Stopped_2, so passengers are exchanged or the train
            // departs in the same frame the run starts.
            StepTrain(train);
        }

        sounds.Play(sounds.level_start, audio);
        sounds.Loop(sounds.music_play_overlay, music.overlay.audio, true);
        music.FadeIn(music.overlay, sounds.overlayFadeInDuration);
        music.FadeTo(music.ambience, sounds.ambienceVolumeWhilePlaying, sounds.overlayFadeInDuration);

        onStart.Invoke();
        return true;
    }

    public bool StopSimulation()
    {
        // The time scale resets in every case; during the intro this call only cancels a queued
        // start.
        Time.timeScale = 1;
        startAfterIntro = false;

        if (state == SimulationState.Intro) return true;
        if (state == SimulationState.Stopped) return false;

        state = SimulationState.Stopped;

        // Every piece goes back to the state saved at the last start, is reparented to the level
        // container and is placed again.
        foreach (Piece piece in level.GetPieces())
        {
            piece.RestoreState();
            piece.transform.parent = level.container;
            piece.SetTransformFromState();
            piece.audio.Stop();
        }

        level.SetPassengersRotation();
        level.UpdatePlatforms();

        foreach (Train train in trains)
        {
            train.path = null;
            train.locomotive.driver.Reset();
        }

        // Run-only state is cleared here, including the door opening that may still be pending
        // through Invoke.
        bounces.Clear();
        complete = false;
        doorsOpen = false;
        failed = false;
        fastForward = false;
        CancelInvoke("DoOpenDoors");
        foreach (Door door in level.GetPieces<Door>()) door.ShowRedLights();

        music.FadeOut(music.overlay, sounds.overlayFadeOutDuration);
        music.FadeTo(music.ambience, 1, sounds.overlayFadeOutDuration);

        return true;
    }

    public bool ShouldHide(Locomotive locomotive)
    {
        foreach (Train train in trains)
        {
            // Pieces are hidden only during the intro and outro, judged from the train's
            // whole-step progress.
            if (train.locomotive != locomotive) continue;
            return ShouldHideAtProgress(train.progress);
        }
        return false;
    }

    public bool ShouldHide(Carriage carriage)
    {
        foreach (Train train in trains)
        {
            int index = train.carriages.IndexOf(carriage);
            if (index == -1) continue;
            // The carriage at list index i sits at progress - i - 1, one cell behind the piece
            // ahead of it.
            return ShouldHideAtProgress(train.progress - index - 1);
        }
        return false;
    }

    bool ShouldHideAtProgress(float progress)
    {
        // In the intro, a piece still more than half a cell before index 0 is hidden. In the
        // outro, any piece past -3 is hidden. Nothing is hidden while stopped or running.
        if (state == SimulationState.Intro) return progress < -0.5f;
        if (state == SimulationState.Outro) return progress > -3;
        return false;
    }

    void RaiseExitProgress(int minimumExitProgress)
    {
        // Only raises the exit threshold, so repeated calls keep the largest value until OnEnable
        // resets it.
        progressBeforeExit = Mathf.Max(progressBeforeExit, minimumExitProgress);
    }

    public void MonolithsAreLowering()
    {
        RaiseExitProgress(exitProgressWhileLoweringMonoliths);
    }

    public void MonolithIsRising()
    {
        RaiseExitProgress(exitProgressWhileRaisingMonolith);
    }

    public void GoingToShowCredits()
    {
        RaiseExitProgress(exitProgressBeforeShowingCredits);
        // showCredits keeps a train's driver driving when the train runs out of path.
        showCredits = true;
    }

    public void AllowOutro()
    {
        outroProhibited = false;
    }

    public void ProhibitOutro()
    {
        // Holds the outro back even after completion. StartOutroIfReady checks the flag each frame
        // until AllowOutro clears it.
        outroProhibited = true;
    }
}
