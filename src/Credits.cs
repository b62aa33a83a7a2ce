using UnityEngine;

public class Credits : MonoBehaviour
{
    /// <summary>
    /// Set before the credits open to start them with the warp effect; cleared once read.
    /// </summary>
    public static bool warp;

    public GameObject warpEffect;

    private void OnEnable()
    {
        warpEffect.SetActive(warp);
        warp = false;
    }
}
