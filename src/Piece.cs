using System.Collections;
using UnityEngine;

/// <summary>
/// A thing on the level's grid. Animated children (door panel, home lid, carriage body) rest at
/// their local origin.
/// </summary>
[RequireComponent(typeof(AudioSource))]
public class Piece : MonoBehaviour
{
    public Vector2i position;
    public Vector2i direction;

    [HideInInspector] public new AudioSource audio;

    Vector2i savedPosition;
    Vector2i savedDirection;
    Coroutine motion;

    protected virtual void Awake()
    {
        audio = GetComponent<AudioSource>();
    }

    public virtual void SaveState()
    {
        savedPosition = position;
        savedDirection = direction;
    }

    /// <summary>
    /// Also stops every running animation of the piece.
    /// </summary>
    public virtual void RestoreState()
    {
        StopAllCoroutines();
        position = savedPosition;
        direction = savedDirection;
    }

    public void SetTransformFromState()
    {
        transform.localPosition = position.ToVector3();
        transform.localRotation = Quaternion.LookRotation(direction.ToVector3());
    }

    /// <summary>
    /// Runs one motion at a time: a new one replaces the last.
    /// </summary>
    protected void Animate(Transform target, Vector3 position, Quaternion rotation, Vector3 arc, float duration)
    {
        if (motion != null) StopCoroutine(motion);
        motion = StartCoroutine(Move(target, position, rotation, arc, duration));
    }

    /// <summary>
    /// Moves the target's local pose to the given one, lifted by arc at the middle of the motion.
    /// </summary>
    public static IEnumerator Move(Transform target, Vector3 position, Quaternion rotation, Vector3 arc, float duration, float delay = 0)
    {
        if (delay > 0) yield return new WaitForSeconds(delay);
        Vector3 fromPosition = target.localPosition;
        Quaternion fromRotation = target.localRotation;
        for (float t = 0; t < 1; t += Time.deltaTime / duration)
        {
            target.localPosition = Vector3.Lerp(fromPosition, position, t) + arc * Mathf.Sin(t * Mathf.PI);
            target.localRotation = Quaternion.Slerp(fromRotation, rotation, t);
            yield return null;
        }
        target.localPosition = position;
        target.localRotation = rotation;
    }

    /// <summary>
    /// After the delay, shrinks the object away in half a second and deactivates it.
    /// </summary>
    public static IEnumerator Warp(GameObject target, float delay)
    {
        yield return new WaitForSeconds(delay);
        Vector3 scale = target.transform.localScale;
        for (float t = 0; t < 1; t += Time.deltaTime / 0.5f)
        {
            target.transform.localScale = scale * (1 - t);
            yield return null;
        }
        target.SetActive(false);
    }
}
