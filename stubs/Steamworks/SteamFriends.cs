// Stand-in for the Steam client (Steamworks): no Steam here, so the overlay asked for is recorded
// and logged.
namespace Steamworks {

	public static class SteamFriends {
		/// <summary>The overlay dialog last asked for.</summary>
		public static string activatedOverlay;

		public static void ActivateGameOverlay(string pchDialog) {
			activatedOverlay = pchDialog;
			UnityEngine.Debug.Log("Steam overlay: " + pchDialog);
		}
	}
}
