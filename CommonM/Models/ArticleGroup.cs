/*
 * A numbered article group, listed by IProxy.GetArticlseGroups.
 */
namespace CommonM.Models
{
    public class ArticleGroup
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
