/*
 * Thin wrappers over the server's contact-to-company date range store: Refresh passes one
 * contact's ranges for one company straight through, and LoadAll reads those ranges back.
 */
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.Client.Access.Proxy;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PELDEBEX.Client.Import.Main
{
    public class DateRangeService : IDateRangeService
    {
        public void Refresh(Guid contactId, Guid companyId, IList<ContactToCompanyDateRange> dateRanges)
        {
            ServerProvider.Server.ContactToCompanyDateRangeDB.Refresh(contactId, companyId, dateRanges);
        }

        public IList<ContactToCompanyDateRange> LoadAll(Guid contactId, Guid companyId)
        {
            // The store is queried by contact only, so ranges for other companies are dropped
            // afterwards in memory.
            var result = ServerProvider.Server.ContactToCompanyDateRangeDB
                                .LoadAllByContactId(contactId)
                                .Where(m => m.CompanyId == companyId)
                                .ToList();
            return result;
        }
    }
}
