namespace App2.Views
{
    /// <summary>
    /// Shows the PDF at Uri in the packaged PDF viewer.
    /// </summary>
    public class PdfWebView : CustomWebView
    {
        public string Uri { get; set; }
    }
}
