/*
 * Pairs an article's optional published and draft IDs with its status, save time and draft
 * content.
 */
using System;

namespace _WELVOTRO.MobileCommon.Articles
{
    public class Article
    {
        public int? ArticleID { get; set; }
        public int? ArticleDraftID { get; set; }
        /// <summary>
        /// True only when ArticleID is null; ArticleDraftID is never consulted.
        /// </summary>
        public bool IsDraftNeverPublished => !ArticleID.HasValue;

        public int ArticleStatus { get; set; }
        public DateTime? SavedTimestamp { get; set; }

        public ArticleDraft ArticleDraft { get; set; }
    }
}
