/// <summary>
/// Track shapes. Track bends its path only for Corner and runs straight for the others.
/// </summary>
public enum TrackType
{
    Straight,
    Corner,
    Partial
}
