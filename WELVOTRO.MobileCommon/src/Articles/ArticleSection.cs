/*
 * One content block of an article draft, with its type, position, content and a description of
 * that content.
 */
namespace _WELVOTRO.MobileCommon.Articles
{
    public class ArticleSection
    {
        public int SectionType { get; set; }
        public int RowOrder { get; set; }
        public string Content { get; set; }
        public string ContentDescription { get; set; }
    }
}
