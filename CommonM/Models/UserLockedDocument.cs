/*
 * Links a document Id to a UserId; this is what IService.AddUserLockedDocument receives.
 */
namespace CommonM.Models
{
    public class UserLockedDocument
    {
        public string Id { get; set; }
        public string UserId { get; set; }
    }
}
