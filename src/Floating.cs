using DG.Tweening;
using UnityEngine;

public class Floating : MonoBehaviour
{
    public Transform[] floatingChildren;


    private void OnEnable()
    {
        foreach (Transform child in floatingChildren)
        {
            // Random height and period per child keep the pieces out of step with each other.
            float delta = Random.Range(0.1f, 0.5f);
            float duration = Random.Range(3f, 5f);
            child.DOMoveY(child.position.y + delta, duration).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
        }
        float parentDelta = Random.Range(0.1f, 0.5f);
        transform.DOMoveY(transform.position.y + parentDelta, 4f).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);
    }

    private void OnDisable()
    {
        // The object goes back first, so that each child then returns to the height it began at.
        DOTween.Rewind(transform);
        foreach (Transform child in floatingChildren)
        {
            // Kills the loops started in OnEnable so re-enabling doesn't stack a second tween on
            // the same transform, once the child is back at its start.
            DOTween.Rewind(child);
            DOTween.Kill(child);
        }
        DOTween.Kill(transform);
    }
}
