/*
 * Contract for posting and removing a license, sending error and message logs with user text, and
 * fetching blog posts.
 */
using MobileAppMvvm.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileAppMvvm.Services.Interfaces
{
    public interface IRestService
    {
        Task<string> PostLicense(string fvNumber, string nip);
        Task RemoveLicenseFromServer();
        Task<string> SendErrorLog(string messageFromUser);
        Task<string> SendMessageLog(string messageFromUser);
        Task<List<Post>> GetBlogPost();
    }
}
