/// <summary>
/// A mutable class holding two int coordinates; assigning it shares one instance instead of copying
/// the values.
/// </summary>
public class Vector2Int
{
    public int x;
    public int y;
    public Vector2Int(int _x, int _y) { x = _x; y = _y; }
}
