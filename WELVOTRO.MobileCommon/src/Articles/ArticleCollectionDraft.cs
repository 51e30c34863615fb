/*
 * Holds a collection draft's name, description, subject, image and publishing details, plus its
 * items; FromArticleCollectionID optionally links the draft to a published collection.
 */
using System;
using System.Collections.Generic;

namespace _WELVOTRO.MobileCommon.Articles
{
    public class ArticleCollectionDraft
    {
        public int ArticleCollectionDraftID { get; set; }
        public int? FromArticleCollectionID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Subject { get; set; }
        public string ImageUrl { get; set; }
        public int? PublishedByUserID { get; set; }
        public DateTime? PublishedTimestamp { get; set; }

        /// <summary>
        /// Starts as an empty list so items can be added without a null check, though the setter
        /// can still assign null.
        /// </summary>
        public List<ArticleCollectionItem> ItemList { get; set; } = new List<ArticleCollectionItem>();
    }
}
