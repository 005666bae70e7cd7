/*
 * Asynchronously syncs domains and updates a suffix list, and exposes the time each was last
 * checked.
 */
using System;
using System.Threading.Tasks;
using ObroRia.Common;

namespace ObroRia.Services.Interfaces
{
    public interface IHostResolverSyncService
    {
        DateTime LastCheckedDomains { get; }

        DateTime LastCheckedSuffixList { get; }
        
        Task<Result> SyncDomainsAsync();

        Task<Result> UpdateSuffixListAsync();
    }
}
