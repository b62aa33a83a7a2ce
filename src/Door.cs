/*
 * Keeps a door's open flag and moves its optional panel, flashes or switches its optional lights,
 * and saves and restores the open flag along with the base piece state.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Faces into the grid. Its state changes at once; the panel sinks one unit when open and the
/// motion lasts 1 / speed seconds. Lights are optional.
/// </summary>
public class Door : Piece
{
    public DoorType Type;
    public DoorExitType exitType;
    public Transform panel;
    public GameObject greenLights;
    public GameObject redLights;

    bool open;
    bool savedOpen;

    public bool IsOpen()
    {
        return open;
    }

    public void Open(float speed)
    {
        open = true;
        if (panel) Animate(panel, Vector3.down, panel.localRotation, Vector3.zero, 1 / speed);
    }

    public void Close(float speed)
    {
        open = false;
        if (panel) Animate(panel, Vector3.zero, panel.localRotation, Vector3.zero, 1 / speed);
    }

    public void ResetToClosed()
    {
        // Stops any flashing still running, and any other coroutine on this door, before the panel
        // is put back.
        StopAllCoroutines();
        open = false;
        if (panel) panel.localPosition = Vector3.zero;
    }

    public void Flash()
    {
        if (redLights) StartCoroutine(Flashing());
    }

    IEnumerator Flashing()
    {
        // Six toggles 0.15 s apart, about 0.9 s, leave the lights as they started; after that they
        // stay on.
        for (int i = 0; i < 6; i++)
        {
            redLights.SetActive(!redLights.activeSelf);
            yield return new WaitForSeconds(0.15f);
        }
        redLights.SetActive(true);
    }

    public void ShowGreenLights()
    {
        if (greenLights) greenLights.SetActive(true);
        if (redLights) redLights.SetActive(false);
    }

    public void ShowRedLights()
    {
        if (greenLights) greenLights.SetActive(false);
        if (redLights) redLights.SetActive(true);
    }

    public override void SaveState()
    {
        base.SaveState();
        savedOpen = open;
    }

    public override void RestoreState()
    {
        base.RestoreState();
        open = savedOpen;
        // Sets the panel at once, with no motion, to where Open or Close would end: one unit down
        // when open.
        if (panel) panel.localPosition = open ? Vector3.down : Vector3.zero;
    }
}
