/// <summary>
/// Screen orientation, numbered as the phone's Android orientation (0..3).
/// </summary>
public enum OrientationState
{
    Other, Portrait, Landscape, Square
}
