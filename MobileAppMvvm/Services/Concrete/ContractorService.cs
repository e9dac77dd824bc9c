/*
 * Returns contractors from the locally synchronized contractor database, filtered by a
 * case-insensitive search on name or NIP. It refuses to query until a contractor sync time has
 * been recorded.
 */
using MobileAppMvvm.DAL;
using MobileAppMvvm.Helpers;
using MobileAppMvvm.Models;
using MobileAppMvvm.Services.Interfaces;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonM.Models;

namespace MobileAppMvvm.Services.Concrete
{
    public class ContractorService : IContractorService
    {
        private readonly AppSettings _appSettings;
        private readonly ContractorsContext _contractorsContext;

        public ContractorService(
            AppSettings appSettings,
            ContractorsContext contractorsContext)
        {
            _appSettings = appSettings;
            _contractorsContext = contractorsContext;
        }

        public async Task<IEnumerable<Contractor>> GetContractors(string searchQuery = "")
        {
            _appSettings.Read();
            // A default sync time means Contractors.db was never downloaded, so the query fails
            // with an exception instead of returning an empty list.
            if (_appSettings.LastSynchronizationContractors == default(DateTime))
                throw new Exception("Nie zsynchronizowano bazy kontrahentów");

            // AsEnumerable moves the filter into memory. The query is deferred, so rows are read
            // only when the caller enumerates the result.
            return _contractorsContext.Contractors.AsNoTracking().AsEnumerable().Where(x => ExtensionMethods.Contains(x.Name, searchQuery, StringComparison.OrdinalIgnoreCase) || ExtensionMethods.Contains(x.NIP, searchQuery, StringComparison.OrdinalIgnoreCase));
        }
    }
}
