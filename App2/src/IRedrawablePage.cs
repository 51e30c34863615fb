namespace App2
{
    /// <summary>
    /// A page that rebuilds its content when a page above it changed its data.
    /// </summary>
    public interface IRedrawablePage
    {
        void Redraw();
    }
}
