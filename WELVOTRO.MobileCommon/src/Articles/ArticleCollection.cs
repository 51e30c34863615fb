/*
 * Mirrors the article record for collections: optional published and draft IDs, status, save time
 * and the draft that holds the collection's contents.
 */
using System;

namespace _WELVOTRO.MobileCommon.Articles
{
    public class ArticleCollection
    {
        public int? ArticleCollectionID { get; set; }
        public int? ArticleCollectionDraftID { get; set; }
        /// <summary>
        /// Depends only on ArticleCollectionID being null, not on the draft ID.
        /// </summary>
        public bool IsDraftNeverPublished => !ArticleCollectionID.HasValue;
        public int ArticleCollectionStatus { get; set; }
        public DateTime? SavedTimestamp { get; set; }

        public ArticleCollectionDraft ArticleCollectionDraft { get; set; }
    }
}
