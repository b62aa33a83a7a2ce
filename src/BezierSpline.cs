using UnityEngine;

/// <summary>
/// Cubic Bézier segments joined end to end: points holds 3n + 1 local control points.
/// </summary>
public class BezierSpline : MonoBehaviour
{
    public Vector3[] points;

    public Vector3 GetPoint(float t)
    {
        int count = (points.Length - 1) / 3;
        t = Mathf.Clamp01(t) * count;
        int i = Mathf.Min((int)t, count - 1);
        t -= i;
        i *= 3;
        float u = 1 - t;
        return transform.TransformPoint(
            points[i] * (u * u * u) + points[i + 1] * (3 * u * u * t) + points[i + 2] * (3 * u * t * t) + points[i + 3] * (t * t * t));
    }
}
