using UnityEngine;

/// <summary>
/// Connections point from the cell's centre out of the sides that the track joins. A partial
/// track uses connection1 only.
/// </summary>
public class Track : Piece
{
    public Vector2i connection1;
    public Vector2i connection2;
    public TrackType type;

    public Vector2i GetOtherConnection(Vector2i connection)
    {
        return connection == connection1 ? connection2 : connection1;
    }

    public Vector3 GetPositionAlong(Vector2i connection, float distance)
    {
        Vector3 c = connection.ToVector3();
        if (type != TrackType.Corner) return position.ToVector3() + c * distance;
        Vector3 o = GetOtherConnection(connection).ToVector3();
        float angle = (distance + 0.5f) * Mathf.PI / 2;
        return position.ToVector3() + (c + o) * 0.5f - (c * Mathf.Cos(angle) + o * Mathf.Sin(angle)) * 0.5f;
    }

    /// <summary>
    /// The heading at the same point as GetPositionAlong, towards the connection.
    /// </summary>
    public Vector3 GetDirectionAlong(Vector2i connection, float distance)
    {
        Vector3 c = connection.ToVector3();
        if (type != TrackType.Corner) return c;
        Vector3 o = GetOtherConnection(connection).ToVector3();
        float angle = (distance + 0.5f) * Mathf.PI / 2;
        return c * Mathf.Sin(angle) - o * Mathf.Cos(angle);
    }
}
