/*
 * Describes one entry of a collection draft: it may point to an article by ID and Guid, carry a
 * chapter name, and nest under another item through ParentArticleCollectionItemID.
 */
using System;

namespace _WELVOTRO.MobileCommon.Articles
{
    public class ArticleCollectionItem
    {
        public int ArticleCollectionItemID { get; set; }
        public int ArticleCollectionDraftID { get; set; }
        public int? ArticleID { get; set; }
        public string ChapterName { get; set; }
        public int RowOrder { get; set; }
        public int? ParentArticleCollectionItemID { get; set; }
        public int Type { get; set; }
        public string ArticleTitle { get; set; }
        public string ArticleSubtitle { get; set; }
        public string ArticleGuid { get; set; }
    }
}
