/// <summary>
/// The simulation's phases: stopped, running, or playing its intro or outro.
/// </summary>
public enum SimulationState
{
    Stopped,
    Running,
    Intro,
    Outro
}
