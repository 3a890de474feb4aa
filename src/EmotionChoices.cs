/// <summary>
/// Emotion categories; the value indexes the emotion segment colours, and 0 means unlabelled.
/// </summary>
public enum EmotionChoices
{
    Other, Excited, Relaxed, Bored, Frustrated
}
