/*
 * Connects the return button to Game.Exit while enabled; OnDisable removes it, so re-enabling
 * never adds it twice.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelUI : MonoBehaviour
{
    public Button returnToLevelSelect;

    private void OnEnable()
    {
        returnToLevelSelect.onClick.AddListener(ReturnToLevelSelect);
    }

    private void OnDisable()
    {
        returnToLevelSelect.onClick.RemoveListener(ReturnToLevelSelect);
    }

    private void ReturnToLevelSelect()
    {
        FindObjectOfType<Game>().Exit();
    }
}
