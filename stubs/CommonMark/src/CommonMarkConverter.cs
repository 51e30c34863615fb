// Stand-in for CommonMark.NET's CommonMarkConverter: turns Markdown into an HTML fragment, the work
// being done by Markdig.
namespace CommonMark
{
    public static class CommonMarkConverter
    {
        public static string Convert(string source)
        {
            return Markdig.Markdown.ToHtml(source);
        }
    }
}
