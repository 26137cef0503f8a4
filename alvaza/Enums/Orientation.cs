namespace alvaza.Enums
{
    /// <summary>
    /// The names are the strings stored, sent and shown.
    /// </summary>
    public enum Orientation
    {
        Straight,
        Gay,
        Bi
    }
}
