/*
 * Pairs a string Id with raw image bytes in Data.
 */
namespace CommonM.Models
{
    public class ArticleImage
    {
        public string Id { get; set; }
        public byte[] Data { get; set; }
    }
}
