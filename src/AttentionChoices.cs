/// <summary>
/// Attention categories; the value indexes the attention segment colours, and 0 means unlabelled.
/// </summary>
public enum AttentionChoices
{
    Other, None, Half, Full
}
