/// <summary>
/// Game.HasSecretSolution is true when any door in the level is Secondary.
/// </summary>
public enum DoorExitType
{
    Primary,
    Secondary
}
