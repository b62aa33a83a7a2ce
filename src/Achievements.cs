using UnityEngine;

public class Achievements : MonoBehaviour {

	public bool IsSupported() {
		#if UNITY_STANDALONE
		return true;
		#else
		return false;
		#endif
	}

}
