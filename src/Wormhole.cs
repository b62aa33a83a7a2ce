/// <summary>
/// A grid piece linked to a twin; TrainPath makes a train leave from the twin's cell.
/// </summary>
public class Wormhole : Piece
{
    public Wormhole Twin;
}
