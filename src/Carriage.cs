using System.Collections;
using UnityEngine;

/// <summary>
/// The optional body dips as passengers get on and off; the optional slime shows once slimed.
/// </summary>
public class Carriage : Piece
{
    public Transform body;
    public GameObject slime;

    bool slimy;
    bool savedSlimy;

    public bool Slimy => slimy;

    public void Boarded(float stepsPerSecond)
    {
        Dip(stepsPerSecond);
    }

    public void Alighted(float stepsPerSecond)
    {
        Dip(stepsPerSecond);
    }

    /// <summary>
    /// The slime shows when the slimy passenger has boarded, one step later.
    /// </summary>
    public void Slimed(float stepsPerSecond)
    {
        slimy = true;
        if (slime) StartCoroutine(ShowSlime(1 / stepsPerSecond));
    }

    IEnumerator ShowSlime(float delay)
    {
        yield return new WaitForSeconds(delay);
        slime.SetActive(true);
    }

    void Dip(float stepsPerSecond)
    {
        if (body) Animate(body, Vector3.zero, body.localRotation, Vector3.down * 0.1f, 1 / stepsPerSecond);
    }

    public override void SaveState()
    {
        base.SaveState();
        savedSlimy = slimy;
    }

    public override void RestoreState()
    {
        base.RestoreState();
        slimy = savedSlimy;
        if (slime) slime.SetActive(slimy);
        if (body) body.localPosition = Vector3.zero;
    }
}
