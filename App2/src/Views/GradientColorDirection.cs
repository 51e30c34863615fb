namespace App2.Views
{
    /// <summary>
    /// The shared code names directions by their edges, the platform renderer by axis; each edge
    /// name is the axis it runs along.
    /// </summary>
    public enum GradientColorDirection
    {
        Horizontal,
        Vertical,
        Diagonal,
        DiagonalReverse,
        LeftToRight = Horizontal,
        TopToBottom = Vertical,
    }
}
