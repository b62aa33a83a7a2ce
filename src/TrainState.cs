/// <summary>
/// Train motion states, with the starting and stopping phases split into numbered steps.
/// </summary>
public enum TrainState
{
    Stopped_1,
    Stopped_2,
    Starting_1,
    Starting_2,
    Moving,
    Stopping_1,
    Stopping_2,
    StartingAndStopping_1,
    StartingAndStopping_2,
    StartingAndStopping_3
}
