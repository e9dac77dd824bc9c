/*
 * Bundles completeElement items, related documents and one articleElement in a single container.
 */
using System.Collections.Generic;

namespace CommonM.Models
{
    public class DocumentComplet
    {
        public List<ArticleElement> completeElement { get; set; }
        public List<Document> documents { get; set; }
        public ArticleElement articleElement { get; set; }
    }
}
