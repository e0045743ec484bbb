/*
 * Contract linking a contact to a company by their Guid identifiers.
 */
using System;

namespace PELDEBEX.Client.Import.Main
{
    public interface IRelationService
    {
        void AddRelation(Guid contactId, Guid companyId);
    }
}
