using UnityEngine;

/// <summary>
/// A monolith showing a secret solution: it lowers two units into the ground, or warps away.
/// </summary>
public class SecretSolutionDisplay : MonoBehaviour
{
    public void Lower(float delay, float stepsPerSecond)
    {
        StartCoroutine(Piece.Move(transform, transform.localPosition + Vector3.down * 2, transform.localRotation, Vector3.zero,
            1 / stepsPerSecond, delay / stepsPerSecond));
    }

    public void Warp(float delay)
    {
        StartCoroutine(Piece.Warp(gameObject, delay));
    }
}
