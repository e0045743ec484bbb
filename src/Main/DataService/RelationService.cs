/*
 * Stores one company-to-contact link on the server, with the company as the left side and the
 * contact as the right side of the relation.
 */
using System;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.Client.Access.Proxy;

namespace PELDEBEX.Client.Import.Main
{
    public class RelationService : IRelationService
    {
        public void AddRelation(Guid contactId, Guid companyId)
        {
            var entityRelation = new EntityRelation
            {
                Type = EntityRelationType.CompanyToContact,
                LeftType = EntityType.Company,
                LeftId = companyId,
                RightType = EntityType.Contact,
                RightId = contactId
            };

            ServerProvider.Server.EntityRelationDB.Insert(entityRelation);
        }
    }
}
