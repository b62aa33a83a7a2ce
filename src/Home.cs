using UnityEngine;

/// <summary>
/// Takes passengers of its colour (Wildcard: any). Opening raises the optional lid half a unit.
/// </summary>
public class Home : Piece
{
    public PassengerColor color;
    public int priority;
    public Transform lid;

    PassengerColor savedColor;

    public void SetColor(PassengerColor color)
    {
        this.color = color;
    }

    public void Open(float stepsPerSecond)
    {
        if (lid) Animate(lid, Vector3.up * 0.5f, lid.localRotation, Vector3.zero, 1 / stepsPerSecond);
    }

    public override void SaveState()
    {
        base.SaveState();
        savedColor = color;
    }

    public override void RestoreState()
    {
        base.RestoreState();
        color = savedColor;
        if (lid) lid.localPosition = Vector3.zero;
    }
}
