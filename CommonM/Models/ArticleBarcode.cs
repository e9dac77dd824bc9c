namespace CommonM.Models
{
    /// <summary>
    /// One barcode belonging to an article; an article may have several.
    /// </summary>
    public class ArticleBarcode
    {
        public int Id { get; set; }
        public string ArticleId { get; set; }
        public string Value { get; set; }
    }
}
