using UnityEngine;

/// <summary>
/// Each move lasts one step. Boarding parents the passenger to the carriage, alighting to the home.
/// </summary>
public class Passenger : Piece
{
    /// <summary>
    /// Facing the camera, which looks at the grid from the -z side.
    /// </summary>
    public static readonly Quaternion FacingCamera = Quaternion.LookRotation(Vector3.back);

    public PassengerColor color;
    public bool slimy;
    public GameObject platform;

    float turnEnd;

    public bool Turning => Time.time < turnEnd;

    public void TurnToFaceCamera(float stepsPerSecond)
    {
        Move(transform.localPosition, FacingCamera, Vector3.zero, stepsPerSecond, true);
    }

    public void TurnToFaceDirection(float stepsPerSecond)
    {
        Move(transform.localPosition, Quaternion.LookRotation(direction.ToVector3()), Vector3.zero, stepsPerSecond, true);
    }

    /// <summary>
    /// Hops towards the carriage and back to its cell.
    /// </summary>
    public void Bounce(Carriage carriage, float stepsPerSecond)
    {
        Vector3 arc = (carriage.position - position).ToVector3() * 0.4f + Vector3.up * 0.2f;
        Move(transform.localPosition, transform.localRotation, arc, stepsPerSecond, false);
    }

    /// <summary>
    /// rotation is in the level container's space; null faces along the carriage.
    /// </summary>
    public void Board(Carriage carriage, float stepsPerSecond, Quaternion? rotation)
    {
        transform.parent = carriage.transform;
        Quaternion localRotation = rotation.HasValue ? Quaternion.Inverse(carriage.transform.localRotation) * rotation.Value : Quaternion.identity;
        Move(Vector3.zero, localRotation, Vector3.up * 0.5f, stepsPerSecond, false);
    }

    public void Alight(Home home, float stepsPerSecond)
    {
        transform.parent = home.transform;
        Quaternion localRotation = Quaternion.Inverse(home.transform.localRotation) * Quaternion.LookRotation(direction.ToVector3());
        Move(Vector3.zero, localRotation, Vector3.up * 0.5f, stepsPerSecond, false);
    }

    void Move(Vector3 position, Quaternion rotation, Vector3 arc, float stepsPerSecond, bool turn)
    {
        turnEnd = turn ? Time.time + 1 / stepsPerSecond : 0;
        Animate(transform, position, rotation, arc, 1 / stepsPerSecond);
    }

    public override void RestoreState()
    {
        base.RestoreState();
        turnEnd = 0;
    }
}
