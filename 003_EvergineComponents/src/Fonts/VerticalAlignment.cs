namespace Evergine.Components.Fonts
{
    /// <summary>
    /// Vertical placement of the text block inside the text box.
    /// </summary>
    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
    }
}
