/// <summary>
/// A train piece that carries the Driver figure in its cab.
/// </summary>
public class Locomotive : Piece
{
    public Driver driver;
}
