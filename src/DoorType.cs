/// <summary>
/// The role of a door: entry or exit, inner or outer.
/// </summary>
public enum DoorType
{
    InnerEntry,
    InnerExit,
    OuterEntry,
    OuterExit
}
