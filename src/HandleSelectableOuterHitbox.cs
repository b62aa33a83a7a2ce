using UnityEngine;

public class HandleSelectableOuterHitbox : MonoBehaviour {

	public bool HasStolenFocus { get; set; }

}
