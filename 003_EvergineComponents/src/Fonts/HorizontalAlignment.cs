namespace Evergine.Components.Fonts
{
    /// <summary>
    /// Horizontal placement of each text line inside the text box.
    /// </summary>
    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
    }
}
