using UnityEngine;

/// <summary>
/// The part of track drawing that the tutorial reads.
/// </summary>
public class Build : MonoBehaviour {

	public Level level;

	public bool FingerIsDown => Input.GetMouseButton(0) || Input.touchCount > 0;

	/// <summary>
	/// The last cell of the line of track that runs on, connected, from the first locomotive.
	/// </summary>
	public Vector2i ActiveTrack {
		get {
			var locomotive = level.GetPieces<Locomotive>()[0];
			var position = locomotive.position;
			var direction = locomotive.direction;
			for (var i = 0; i < 1000; i++) {
				var track = level.GetPieceAt<Track>(position + direction);
				if (track == null || (track.connection1 != -direction && track.connection2 != -direction)) break;
				position += direction;
				if (track.type == TrackType.Partial) break;
				direction = track.GetOtherConnection(-direction);
			}
			return position;
		}
	}

}
