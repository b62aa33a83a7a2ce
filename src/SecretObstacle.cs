using System.Collections;
using UnityEngine;

/// <summary>
/// Stands in the scene at its raised pose; it rises from two units below it in two seconds.
/// </summary>
public class SecretObstacle : Piece
{
    public GameObject lights;

    Vector3 raisedPosition;
    Vector3 scale;

    Transform Container => FindObjectOfType<Level>().container;

    protected override void Awake()
    {
        base.Awake();
        raisedPosition = transform.localPosition;
        scale = transform.localScale;
    }

    public Vector2i CalculatePosition()
    {
        Vector3 local = Container.InverseTransformPoint(transform.position);
        return new Vector2i(Mathf.RoundToInt(local.x), Mathf.RoundToInt(local.z));
    }

    public Vector2i CalculateDirection()
    {
        Vector3 forward = Container.InverseTransformDirection(transform.forward);
        if (Mathf.Abs(forward.x) > Mathf.Abs(forward.z)) return new Vector2i(forward.x > 0 ? 1 : -1, 0);
        return new Vector2i(0, forward.z > 0 ? 1 : -1);
    }

    public void Raise()
    {
        ResetToRaised();
        transform.localPosition = raisedPosition + Vector3.down * 2;
        Animate(transform, raisedPosition, transform.localRotation, Vector3.zero, 2);
    }

    public void ResetToRaised()
    {
        StopAllCoroutines();
        transform.localPosition = raisedPosition;
        transform.localScale = scale;
        if (lights) lights.SetActive(false);
    }

    /// <summary>
    /// Lights after the delay, then warps away one second later.
    /// </summary>
    public void LightAndWarp(float delay)
    {
        StartCoroutine(Light(delay));
        StartCoroutine(Warp(gameObject, delay + 1));
    }

    IEnumerator Light(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (lights) lights.SetActive(true);
    }

    /// <summary>
    /// Only raised obstacles are active, so a restore leaves it raised.
    /// </summary>
    public override void RestoreState()
    {
        base.RestoreState();
        ResetToRaised();
    }
}
