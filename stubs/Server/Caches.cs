// Stand-in for the client's entity items and shared caches (PELDEBEX.Client.Framework.Business items,
// PELDEBEX.Client.Access.Cache.Shared.*DB, absent): thin views over the same in-memory store as ServerProvider.Server.
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.Client.Framework.Business;
using PELDEBEX.Client.Framework.ItemData.Proxy;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Object;
using Entity = PELDEBEX.ServerCluster.Object.Entity;

namespace PELDEBEX.Client.Framework.Business
{
    public interface IEntityItem
    {
        Guid Id { get; }
        EntityType EntityType { get; }
    }

    public abstract class EntityItem : IEntityItem
    {
        protected EntityItem(EntityType entityType, Guid id)
        {
            EntityType = entityType;
            Id = id;
        }

        public Guid Id { get; set; }
        public EntityType EntityType { get; }
        public Guid OwnerId { get; set; }
    }

    public class ContactItem : EntityItem
    {
        public ContactItem() : base(EntityType.contact, Guid.Empty)
        {
        }

        public ContactItem(Guid id) : base(EntityType.contact, id)
        {
        }

        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IfSystem { get; set; }
        public string Name => ((FirstName ?? string.Empty).Trim() + " " + (LastName ?? string.Empty).Trim()).Trim();
    }

    public class CompanyItem : EntityItem
    {
        public CompanyItem() : base(EntityType.company, Guid.Empty)
        {
        }

        public CompanyItem(Guid id) : base(EntityType.company, id)
        {
        }

        public string CompanyName { get; set; }
        public bool IfSystem { get; set; }
    }

    public class ProjectItem : EntityItem
    {
        public ProjectItem() : base(EntityType.project, Guid.Empty)
        {
        }

        public ProjectItem(ProjectShort project) : base(EntityType.project, project.Id)
        {
        }
    }

    public class CategoryItem : EntityItem
    {
        public CategoryItem(Guid id) : base(EntityType.category, id)
        {
        }

        public Guid CategoryId => Id;
        public Guid ParentId { get; set; }
        public string Name { get; set; }
        public string FullPathWithoutAllCategories { get; set; }
    }

    public class EntityRelationItem
    {
        public EntityRelationItem(EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, EntityRelationType type)
        {
            LeftType = leftType;
            LeftId = leftId;
            RightType = rightType;
            RightId = rightId;
            Type = type;
        }

        public EntityType LeftType { get; }
        public Guid LeftId { get; }
        public EntityType RightType { get; }
        public Guid RightId { get; }
        public EntityRelationType Type { get; }
    }
}

namespace PELDEBEX.Client.Framework.ItemData.Proxy
{
    public static class ItemFactory
    {
        public static ContactItem ToItem(ContactLong contact)
        {
            return contact == null ? null : new ContactItem(contact.Contact.Id)
            {
                FirstName = contact.Contact.FirstName,
                LastName = contact.Contact.LastName,
                IfSystem = contact.Contact.IfSystem,
                OwnerId = contact.Contact.OwnerId
            };
        }

        public static CompanyItem ToItem(CompanyLong company)
        {
            return company == null ? null : new CompanyItem(company.Company.Id)
            {
                CompanyName = company.Company.CompanyName,
                IfSystem = company.Company.IfSystem,
                OwnerId = company.Company.OwnerId
            };
        }

        public static CategoryItem ToItem(Category category)
        {
            if (category == null)
            {
                return null;
            }
            string path = DataStore.CategoryPath(category, false);
            return new CategoryItem(category.Id)
            {
                ParentId = category.ParentId,
                Name = category.Name,
                OwnerId = category.OwnerId,
                FullPathWithoutAllCategories = path.Length == 0 ? category.Name : path
            };
        }
    }
}

namespace PELDEBEX.Client.Access.Cache.Shared
{
    public static class ContactDB
    {
        public static IList<Guid> GetContactsFromName(string name)
        {
            return ServerProvider.Server.ContactDB.Where(c => DataStore.Same(ItemFactory.ToItem(c).Name, name)).Select(c => c.Contact.Id).ToList();
        }

        public static Guid GetContactIdFromDefaultEmailAddress(string emailAddress)
        {
            return ServerProvider.Server.ContactDB
                .Where(c => DataStore.Same((c.EmailAddresses.FirstOrDefault(e => e.IsDefault) ?? c.EmailAddresses.FirstOrDefault())?.Email, emailAddress)
                            && !string.IsNullOrWhiteSpace(emailAddress))
                .Select(c => c.Contact.Id)
                .FirstOrDefault();
        }

        public static ContactItem ContactFromContactId(Guid contactId)
        {
            return ItemFactory.ToItem(ServerProvider.Server.ContactDB.Read(contactId));
        }

        public static ContactLong Read(Guid contactId)
        {
            return ServerProvider.Server.ContactDB.Read(contactId);
        }

        public static Guid Insert(object sender, ContactLong contact)
        {
            return ServerProvider.Server.ContactDB.Insert(contact).Contact.Id;
        }

        public static void Update(object sender, ContactLong contact)
        {
            ServerProvider.Server.ContactDB.Update(contact);
        }
    }

    public static class CompanyDB
    {
        public static IList<Guid> GetCompaniesFromName(string companyName)
        {
            return ServerProvider.Server.CompanyDB.Where(c => DataStore.Same(c.Company.CompanyName, companyName)).Select(c => c.Company.Id).ToList();
        }

        public static CompanyItem CompanyFromCompanyId(Guid companyId)
        {
            return ItemFactory.ToItem(ServerProvider.Server.CompanyDB.Read(companyId));
        }

        public static CompanyLong Read(Guid companyId)
        {
            return ServerProvider.Server.CompanyDB.Read(companyId);
        }

        public static Guid Insert(object sender, CompanyLong company)
        {
            return ServerProvider.Server.CompanyDB.Insert(company).Company.Id;
        }

        public static void Update(object sender, CompanyLong company)
        {
            ServerProvider.Server.CompanyDB.Update(company);
        }
    }

    public static class CategoryDB
    {
        public static CategoryItem GetCategoryRoot()
        {
            return ItemFactory.ToItem(ServerProvider.Server.CategoryDB.CategoryRoot());
        }

        public static CategoryItem CategoryFromCategoryId(Guid categoryId)
        {
            return ItemFactory.ToItem(ServerProvider.Server.CategoryDB.Read(categoryId)?.Category);
        }

        public static IList<CategoryItem> ReadAll()
        {
            return ServerProvider.Server.CategoryDB.LoadAllCategoriesByUserId(DataStore.Data.LoginUserId).Select(ItemFactory.ToItem).ToList();
        }

        public static CategoryLong Read(Guid categoryId)
        {
            return ServerProvider.Server.CategoryDB.Read(categoryId);
        }

        public static Guid Insert(object sender, CategoryLong category)
        {
            return ServerProvider.Server.CategoryDB.Insert(category);
        }
    }

    public static class ProjectDB
    {
        public static Guid ProjectFromName(string name)
        {
            return ServerProvider.Server.ProjectDB.Where(p => DataStore.Same(p.Project.Name, name)).Select(p => p.Project.Id).FirstOrDefault();
        }

        public static ProjectLong Read(Guid projectId)
        {
            return ServerProvider.Server.ProjectDB.Read(projectId);
        }

        public static ProjectLong Insert(object sender, ProjectLong project)
        {
            return ServerProvider.Server.ProjectDB.Insert(project);
        }

        public static void Update(object sender, ProjectLong project)
        {
            ServerProvider.Server.ProjectDB.Update(project);
        }

        public static void InsertProjectParticipant(ProjectItem project, IEntityItem participant, bool sendNotification)
        {
            lock (DataStore.Sync)
            {
                if (ServerProvider.Server.ProjectDB.Read(project.Id) == null)
                {
                    throw new InvalidOperationException($"The project {project.Id} does not exist.");
                }
                DataStore.Relate(EntityType.project, project.Id, participant.EntityType, participant.Id, EntityRelationType.Child);
            }
        }
    }

    public static class EntityRelationDB
    {
        public static bool Contains(EntityRelationItem relation)
        {
            lock (DataStore.Sync)
            {
                return DataStore.HasRelation(relation.LeftType, relation.LeftId, relation.RightType, relation.RightId, relation.Type);
            }
        }

        public static void Insert(object sender, EntityRelationItem relation)
        {
            lock (DataStore.Sync)
            {
                DataStore.Relate(relation.LeftType, relation.LeftId, relation.RightType, relation.RightId, relation.Type);
            }
        }

        public static IList<Guid> ListAllIds(EntityType leftType, Guid leftId, EntityType rightType, EntityRelationType type)
        {
            lock (DataStore.Sync)
            {
                return DataStore.Relations(leftType, leftId, rightType, type).Select(r => r.RightId).ToList();
            }
        }
    }

    public static class CommonDB
    {
        public static IList<IEntityItem> GetEntityItemsFromName(EntityType entityType, string name, bool partialMatch)
        {
            Func<string, bool> matches = text => partialMatch
                ? (text ?? string.Empty).IndexOf(DataStore.Key(name), StringComparison.OrdinalIgnoreCase) >= 0
                : DataStore.Same(text, name);
            switch (entityType)
            {
                case EntityType.category:
                    return CategoryDB.ReadAll().Where(c => matches(c.Name)).Cast<IEntityItem>().ToList();
                case EntityType.contact:
                    return ServerProvider.Server.ContactDB.Where(c => matches(ItemFactory.ToItem(c).Name)).Select(ItemFactory.ToItem).Cast<IEntityItem>().ToList();
                case EntityType.company:
                    return ServerProvider.Server.CompanyDB.Where(c => matches(c.Company.CompanyName)).Select(ItemFactory.ToItem).Cast<IEntityItem>().ToList();
                case EntityType.project:
                    return ServerProvider.Server.ProjectDB.Where(p => matches(p.Project.Name)).Select(p => new ProjectItem { Id = p.Project.Id, OwnerId = p.Project.OwnerId }).Cast<IEntityItem>().ToList();
                default:
                    return new List<IEntityItem>();
            }
        }

        public static Entity GetEntityFromEmailAddress(Guid userId, string emailAddress)
        {
            ContactLong contact = ServerProvider.Server.ContactDB.Where(c => c.EmailAddresses.Any(e => DataStore.Same(e.Email, emailAddress))).FirstOrDefault();
            if (contact != null)
            {
                return new Entity(EntityType.contact, contact.Contact.Id);
            }
            CompanyLong company = ServerProvider.Server.CompanyDB.Where(c => c.EmailAddresses.Any(e => DataStore.Same(e.Email, emailAddress))).FirstOrDefault();
            return company == null ? null : new Entity(EntityType.company, company.Company.Id);
        }
    }

    public static class PermissionDB
    {
        public static bool IsAuthorized(EntityItem item, AccessRight right)
        {
            lock (DataStore.Sync)
            {
                Guid userId = DataStore.Data.LoginUserId;
                var user = DataStore.Data.Users.FirstOrDefault(u => u.Id == userId);
                bool ownItem = item.OwnerId == Guid.Empty || item.OwnerId == userId;
                return user != null && ownItem && user.Rights.Contains(right);
            }
        }
    }
}
