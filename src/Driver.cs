using UnityEngine;

/// <summary>
/// The figure in the locomotive's cab: it leans forward while driving.
/// </summary>
public class Driver : MonoBehaviour
{
    public bool Driving { get; set; }

    Quaternion rest;

    void Awake()
    {
        rest = transform.localRotation;
    }

    void Update()
    {
        Quaternion target = rest * Quaternion.Euler(Driving ? 15 : 0, 0, 0);
        transform.localRotation = Quaternion.Slerp(transform.localRotation, target, Mathf.Clamp01(Time.deltaTime * 10));
    }

    public void Reset()
    {
        Driving = false;
        transform.localRotation = rest;
    }
}
