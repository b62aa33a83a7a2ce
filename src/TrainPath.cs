using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cells a train will cover, rear first: tracks, and wormholes through which it passes to
/// their twins. Indices before 0 and after the last go on straight.
/// </summary>
public class TrainPath
{
    List<Piece> pieces;
    List<Vector2i> directions = new List<Vector2i>();

    public int Length => pieces.Count;

    public TrainPath(List<Piece> pieces)
    {
        this.pieces = pieces;
        for (int i = 0; i < pieces.Count; i++)
        {
            if (i + 1 < pieces.Count) directions.Add(pieces[i + 1].position - Exit(i));
            else if (pieces[i] is Track track) directions.Add(track.GetOtherConnection(i > 0 ? -directions[i - 1] : track.connection1));
            else directions.Add(directions[i - 1]);
        }
    }

    /// <summary>
    /// The cell that a train leaves piece i from: a wormhole's twin, else the piece's own.
    /// </summary>
    Vector2i Exit(int i)
    {
        return pieces[i] is Wormhole wormhole ? wormhole.Twin.position : pieces[i].position;
    }

    Vector2i Position(int i)
    {
        if (i < 0) return pieces[0].position + directions[0] * i;
        if (i >= pieces.Count) return Exit(pieces.Count - 1) + directions[pieces.Count - 1] * (i - pieces.Count + 1);
        return pieces[i].position;
    }

    Vector2i Direction(int i)
    {
        return directions[Mathf.Clamp(i, 0, pieces.Count - 1)];
    }

    public Vector2i GetPosition(float distance)
    {
        return Position(Mathf.RoundToInt(distance));
    }

    public Vector2i GetDirection(float distance)
    {
        return Direction(Mathf.RoundToInt(distance));
    }

    /// <summary>
    /// Places the piece at distance along the path, in the level container's space.
    /// </summary>
    public void UpdatePieceTransform(Piece piece, float distance)
    {
        int i = Mathf.FloorToInt(distance + 0.5f);
        float t = distance - i;
        Vector2i direction = Direction(i);
        Vector3 position;
        Vector3 forward = direction.ToVector3();

        if (i >= 0 && i < pieces.Count && pieces[i] is Track track)
        {
            position = track.GetPositionAlong(direction, t);
            forward = track.GetDirectionAlong(direction, t);
        }
        else
        {
            Vector2i cell = (i >= 0 && i < pieces.Count && t >= 0) ? Exit(i) : Position(i);
            position = cell.ToVector3() + direction.ToVector3() * t;
        }

        Transform space = pieces[0].transform.parent;
        piece.transform.position = space.TransformPoint(position);
        piece.transform.rotation = space.rotation * Quaternion.LookRotation(forward);
    }
}
