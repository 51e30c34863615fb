/*
 * Holds an article draft's title, subtitle, responsible editor and publishing details, plus its
 * content sections; FromArticleID optionally ties the draft to a published article.
 */
using System;
using System.Collections.Generic;

namespace _WELVOTRO.MobileCommon.Articles
{
    public class ArticleDraft
    {
        #region Properties

        public int ArticleDraftID { get; set; }
        public int? FromArticleID { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string ResponsibleEditor { get; set; }
        public int? PublishedByUserID { get; set; }
        public DateTime? PublishedTimestamp { get; set; }

        /// <summary>
        /// Initialised empty so sections can be appended straight away.
        /// </summary>
        public List<ArticleSection> SectionList { get; set; } = new List<ArticleSection>();

        #endregion
    }
}
