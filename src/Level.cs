/*
 * Answers which pieces are in the grid and where: GetPieces gathers the Piece components under
 * container, then the added pieces that still exist, are active and were not already found, and
 * every other query filters that list by type, cell or adjacency. Each call walks the hierarchy
 * again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The grid: the active pieces under container, plus those given to Add. Cells lie at integer
/// (x, 0, y) in the container's space; the playing grid is width × height from (0, 0).
/// </summary>
public class Level : MonoBehaviour
{
    public Transform container;
    public int width;
    public int height;

    public UnityEvent onReset;
    public UnityEvent onUndo;
    public UnityEvent onRedo;

    /// <summary>
    /// Pieces kept outside container; they stay listed after being destroyed, and GetPieces skips
    /// them then.
    /// </summary>
    List<Piece> added = new List<Piece>();

    public List<Piece> GetPieces()
    {
        List<Piece> pieces = new List<Piece>(container.GetComponentsInChildren<Piece>());
        foreach (Piece piece in added)
        {
            if (piece && piece.gameObject.activeInHierarchy && !pieces.Contains(piece)) pieces.Add(piece);
        }
        return pieces;
    }

    public List<T> GetPieces<T>() where T : Piece
    {
        List<T> pieces = new List<T>();
        foreach (Piece piece in GetPieces())
        {
            if (piece is T t) pieces.Add(t);
        }
        return pieces;
    }

    public T GetPieceAt<T>(Vector2i position) where T : Piece
    {
        foreach (T piece in GetPieces<T>())
        {
            // Returns the first match in GetPieces order; other pieces of that type on the same
            // cell are not returned.
            if (piece.position == position) return piece;
        }
        return null;
    }

    public List<T> GetPiecesAdjacentTo<T>(Vector2i position) where T : Piece
    {
        List<T> pieces = new List<T>();
        foreach (T piece in GetPieces<T>())
        {
            Vector2i offset = piece.position - position;
            // Side neighbours only: from (2, 1), (2, 0) counts but the diagonal (3, 0) does not.
            if (Mathf.Abs(offset.x) + Mathf.Abs(offset.y) == 1) pieces.Add(piece);
        }
        return pieces;
    }

    public bool IsValid(Vector2i position)
    {
        // Upper bounds are exclusive: on an 8 × 2 grid x runs 0–7 and y 0–1.
        return position.x >= 0 && position.x < width && position.y >= 0 && position.y < height;
    }

    public void Add(Piece piece)
    {
        added.Add(piece);
    }

    public void RemoveAllTrackOverlapping(Vector2i position)
    {
        foreach (Track track in GetPieces<Track>())
        {
            // Destroy takes effect after the current frame, so the track still shows up in queries
            // until then.
            if (track.position == position) Destroy(track.gameObject);
        }
    }

    public void SetPassengersRotation()
    {
        foreach (Passenger passenger in GetPieces<Passenger>())
        {
            passenger.transform.localRotation = Passenger.FacingCamera;
        }
    }

    /// <summary>
    /// A passenger's platform shows while the passenger waits on its own cell.
    /// </summary>
    public void UpdatePlatforms()
    {
        foreach (Passenger passenger in GetPieces<Passenger>())
        {
            if (passenger.platform) passenger.platform.SetActive(!GetPieceAt<Carriage>(passenger.position) && !GetPieceAt<Home>(passenger.position));
        }
    }
}
