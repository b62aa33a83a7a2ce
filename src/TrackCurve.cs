using UnityEngine;

/// <summary>
/// The entry or exit line outside the grid. Its spline starts at the edge of the first grid cell,
/// 0.3 above the cells' plane.
/// </summary>
public class TrackCurve : Piece
{
    public BezierSpline spline;

    /// <summary>
    /// The spline's length measured in the level container's cells.
    /// </summary>
    public float Length
    {
        get
        {
            float length = 0;
            Vector3 last = transform.parent.InverseTransformPoint(spline.GetPoint(0));
            for (int i = 1; i <= 32; i++)
            {
                Vector3 point = transform.parent.InverseTransformPoint(spline.GetPoint(i / 32f));
                length += Vector3.Distance(last, point);
                last = point;
            }
            return length;
        }
    }
}
