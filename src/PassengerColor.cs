/// <summary>
/// The passenger colours, followed by a Wildcard value.
/// </summary>
public enum PassengerColor
{
    Red,
    Yellow,
    Green,
    Blue,
    Wildcard
}
