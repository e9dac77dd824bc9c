/*
 * Contract for fetching contractors, optionally filtered by a search query.
 */
using CommonM.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MobileAppMvvm.Services.Interfaces
{
    public interface IContractorService
    {
        Task<IEnumerable<Contractor>> GetContractors(string searchQuery = "");
    }
}
