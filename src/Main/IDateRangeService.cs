/*
 * Contract for loading every ContactToCompanyDateRange of one contact and company pair, and for
 * refreshing that pair from a given list.
 */
using System;
using System.Collections.Generic;

namespace PELDEBEX.Client.Import.Main
{
    public interface IDateRangeService
    {
        void Refresh(Guid contactId, Guid companyId, IList<PELDEBEX.ServerCluster.Module.ContactToCompanyDateRange> dateRanges);
        IList<PELDEBEX.ServerCluster.Module.ContactToCompanyDateRange> LoadAll(Guid contactId, Guid companyId);
    }
}
