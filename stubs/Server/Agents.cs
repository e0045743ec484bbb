// Stand-in for the CRM server proxy (PELDEBEX.Client.Access.Proxy.ServerProvider and its service agents, absent):
// every *DB member works on the one in-memory store (Store.cs); ServerProvider.Load/Save read and write its data file.
using System;
using System.Collections.Generic;
using System.Linq;
using PELDEBEX.Client.Access.Cache;
using PELDEBEX.Client.MetaData.Loader;
using PELDEBEX.Client.Server;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Extension;
using PELDEBEX.ServerCluster.MetaData;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Property;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.ServerCluster.Server;
using PELDEBEX.ServerCluster.Utils;
using Entity = PELDEBEX.ServerCluster.Object.Entity;

namespace PELDEBEX.ServerCluster.Proxy.ServiceAgent
{
    using Entity = PELDEBEX.ServerCluster.Object.Entity;

    public class ServerAgent
    {
        public ContactServiceAgent ContactDB { get; } = new ContactServiceAgent();
        public CompanyServiceAgent CompanyDB { get; } = new CompanyServiceAgent();
        public ProjectServiceAgent ProjectDB { get; } = new ProjectServiceAgent();
        public CategoryServiceAgent CategoryDB { get; } = new CategoryServiceAgent();
        public EntityRelationServiceAgent EntityRelationDB { get; } = new EntityRelationServiceAgent();
        public DateRangeServiceAgent ContactToCompanyDateRangeDB { get; } = new DateRangeServiceAgent();
        public ServerSettingServiceAgent ServerSettingDB { get; } = new ServerSettingServiceAgent();
        public TaskServiceAgent TaskDB { get; } = new TaskServiceAgent();
        public CalendarServiceAgent CalendarDB { get; } = new CalendarServiceAgent();
        public CalendarCategoryServiceAgent CalendarCategoryDB { get; } = new CalendarCategoryServiceAgent();
        public ProjectPropertyServiceAgent ProjectPropertyDB { get; } = new ProjectPropertyServiceAgent();
        public ListServiceAgent<ProjectType> ProjectTypeDB { get; } = new ListServiceAgent<ProjectType>(d => d.ProjectTypes);
        public ListServiceAgent<TaskStatus> TaskStatusDB { get; } = new ListServiceAgent<TaskStatus>(d => d.TaskStatuses);
        public ListServiceAgent<TaskPriority> TaskPriorityDB { get; } = new ListServiceAgent<TaskPriority>(d => d.TaskPriorities);
        public ListServiceAgent<TaskType> TaskTypeDB { get; } = new ListServiceAgent<TaskType>(d => d.TaskTypes);
        public ListServiceAgent<ContactMeta> ContactMetaDB { get; } = new ListServiceAgent<ContactMeta>(d => d.ContactMetas);
        public ListServiceAgent<CompanyMeta> CompanyMetaDB { get; } = new ListServiceAgent<CompanyMeta>(d => d.CompanyMetas);
        public ListServiceAgent<ProjectMeta> ProjectMetaDB { get; } = new ListServiceAgent<ProjectMeta>(d => d.ProjectMetas);
    }

    public class ListServiceAgent<T>
    {
        private readonly Func<ServerData, List<T>> select;

        public ListServiceAgent(Func<ServerData, List<T>> select)
        {
            this.select = select;
        }

        public IList<T> LoadAll()
        {
            return DataStore.Copy(select(DataStore.Data));
        }
    }

    public abstract class LongServiceAgent<TLong> where TLong : class
    {
        private readonly EntityType entityType;

        protected LongServiceAgent(EntityType entityType)
        {
            this.entityType = entityType;
        }

        protected abstract List<TLong> Items { get; }

        protected abstract EntityBase Head(TLong item);

        protected abstract Entity Owner(TLong item);

        protected abstract void Store(TLong item, Guid id);

        protected abstract void Fill(TLong item, Guid id);

        public TLong Insert(TLong item)
        {
            lock (DataStore.Sync)
            {
                TLong copy = EntityCloner.Clone(item);
                EntityBase head = Head(copy);
                if (head.Id == Guid.Empty || Find(head.Id) != null)
                {
                    head.Id = Guid.NewGuid();
                }
                if (head.OwnerId == Guid.Empty)
                {
                    head.OwnerId = Owner(copy)?.Id ?? DataStore.Data.LoginUserId;
                }
                if (head.CreatedBy == Guid.Empty)
                {
                    head.CreatedBy = DataStore.Data.LoginUserId;
                }
                if (head.CreatedOn == default)
                {
                    head.CreatedOn = DateTime.UtcNow;
                }
                Store(copy, head.Id);
                Items.Add(copy);
                return Read(head.Id);
            }
        }

        public void Update(TLong item)
        {
            lock (DataStore.Sync)
            {
                TLong copy = EntityCloner.Clone(item);
                Guid id = Head(copy).Id;
                int index = Items.FindIndex(x => Head(x).Id == id);
                if (index < 0)
                {
                    throw new InvalidOperationException($"The {entityType} {id} does not exist.");
                }
                Store(copy, id);
                Items[index] = copy;
            }
        }

        public TLong Read(Guid id)
        {
            lock (DataStore.Sync)
            {
                TLong stored = Find(id);
                if (stored == null)
                {
                    return null;
                }
                TLong copy = EntityCloner.Clone(stored);
                Fill(copy, id);
                return copy;
            }
        }

        internal List<TLong> Where(Func<TLong, bool> predicate)
        {
            lock (DataStore.Sync)
            {
                return Items.Where(predicate).ToList();
            }
        }

        private TLong Find(Guid id)
        {
            return Items.FirstOrDefault(x => Head(x).Id == id);
        }
    }

    public class ContactServiceAgent : LongServiceAgent<ContactLong>
    {
        public ContactServiceAgent() : base(EntityType.contact)
        {
        }

        protected override List<ContactLong> Items => DataStore.Data.Contacts;

        protected override EntityBase Head(ContactLong item) => item.Contact;

        protected override Entity Owner(ContactLong item) => item.OwnerEntity;

        protected override void Store(ContactLong item, Guid id)
        {
            item.Extension = item.Extension ?? new ContactExtension();
            item.EmailAddresses = item.EmailAddresses ?? new List<EmailAddress>();
            item.PhoneNumbers = item.PhoneNumbers ?? new List<PhoneNumber>();
            item.PostAddresses = item.PostAddresses ?? new List<PostAddress>();
            item.Extension.Id = id;
            if (item.IMAccount != null)
            {
                item.IMAccount.EntityType = EntityType.contact;
                item.IMAccount.EntityId = id;
            }
            DataStore.RelatePartners(EntityType.contact, id, item.BusinessEntities);
            item.BusinessEntities = new List<Entity>();
        }

        protected override void Fill(ContactLong item, Guid id)
        {
            item.OwnerEntity = item.OwnerEntity ?? new Entity(EntityType.user, item.Contact.OwnerId);
            item.BusinessEntities = DataStore.Partners(EntityType.contact, id, EntityType.category, EntityType.company, EntityType.user);
        }

        public ContactLong LoadContactByEmailAddress(string emailAddress)
        {
            ContactLong found = Where(c => c.EmailAddresses.Any(e => DataStore.Same(e.Email, emailAddress))).FirstOrDefault();
            return found == null ? null : Read(found.Contact.Id);
        }

        public Guid GetOwnedSystemContactId()
        {
            return Where(c => c.Contact.IfSystem && c.Contact.OwnerId == DataStore.Data.LoginUserId).Select(c => c.Contact.Id).FirstOrDefault();
        }
    }

    public class CompanyServiceAgent : LongServiceAgent<CompanyLong>
    {
        public CompanyServiceAgent() : base(EntityType.company)
        {
        }

        protected override List<CompanyLong> Items => DataStore.Data.Companies;

        protected override EntityBase Head(CompanyLong item) => item.Company;

        protected override Entity Owner(CompanyLong item) => item.OwnerEntity;

        protected override void Store(CompanyLong item, Guid id)
        {
            item.Extension = item.Extension ?? new CompanyExtension();
            item.EmailAddresses = item.EmailAddresses ?? new List<EmailAddress>();
            item.PhoneNumbers = item.PhoneNumbers ?? new List<PhoneNumber>();
            item.PostAddresses = item.PostAddresses ?? new List<PostAddress>();
            item.Extension.Id = id;
            if (item.IMAccount != null)
            {
                item.IMAccount.EntityType = EntityType.company;
                item.IMAccount.EntityId = id;
            }
            DataStore.RelatePartners(EntityType.company, id, item.BusinessEntities);
            item.BusinessEntities = new List<Entity>();
        }

        protected override void Fill(CompanyLong item, Guid id)
        {
            item.OwnerEntity = item.OwnerEntity ?? new Entity(EntityType.user, item.Company.OwnerId);
            item.BusinessEntities = DataStore.Partners(EntityType.company, id, EntityType.category, EntityType.contact, EntityType.user);
        }

        public CompanyLong LoadCompanyByName(string companyName)
        {
            CompanyLong found = Where(c => DataStore.Same(c.Company.CompanyName, companyName)).FirstOrDefault();
            return found == null ? null : Read(found.Company.Id);
        }
    }

    public class ProjectServiceAgent : LongServiceAgent<ProjectLong>
    {
        private static readonly EntityType[] MemberTypes = { EntityType.contact, EntityType.company, EntityType.user };

        public ProjectServiceAgent() : base(EntityType.project)
        {
        }

        protected override List<ProjectLong> Items => DataStore.Data.Projects;

        protected override EntityBase Head(ProjectLong item) => item.Project;

        protected override Entity Owner(ProjectLong item) => item.OwnerEntity;

        protected override void Store(ProjectLong item, Guid id)
        {
            item.Extension = item.Extension ?? new ProjectExtension();
            item.Extension.Id = id;
            foreach (Entity member in (item.MemberEntities ?? new List<Entity>()).Where(m => m != null))
            {
                DataStore.Relate(EntityType.project, id, member.EntityType, member.Id, EntityRelationType.Child);
            }
            DataStore.RelatePartners(EntityType.project, id, item.BusinessEntities);
            item.MemberEntities = new List<Entity>();
            item.BusinessEntities = new List<Entity>();
            item.ProjectMetas = null;
        }

        protected override void Fill(ProjectLong item, Guid id)
        {
            item.OwnerEntity = item.OwnerEntity ?? new Entity(EntityType.user, item.Project.OwnerId);
            item.MemberEntities = DataStore.Data.Relations
                .Where(r => r.LeftType == EntityType.project && r.LeftId == id && r.Type == EntityRelationType.Child && MemberTypes.Contains(r.RightType))
                .Select(r => new Entity(r.RightType, r.RightId))
                .ToList();
            item.BusinessEntities = DataStore.Partners(EntityType.project, id, EntityType.category);
        }

        public ProjectShort ProjectFromTicketId(string ticketId)
        {
            return Where(p => DataStore.Same(p.Project.TicketId, ticketId))
                .Select(p => new ProjectShort { Id = p.Project.Id })
                .FirstOrDefault();
        }
    }

    public class CategoryServiceAgent
    {
        public Category CategoryRoot()
        {
            lock (DataStore.Sync)
            {
                return DataStore.ReadCategory(DataStore.Data.CategoryRootId);
            }
        }

        public IList<Category> LoadAllCategoriesByUserId(Guid userId)
        {
            lock (DataStore.Sync)
            {
                return DataStore.Data.Categories.Select(c => DataStore.ReadCategory(c.Id)).ToList();
            }
        }

        public Guid Insert(CategoryLong categoryLong)
        {
            lock (DataStore.Sync)
            {
                Category category = EntityCloner.Clone(categoryLong.Category);
                if (string.IsNullOrWhiteSpace(category.Name))
                {
                    throw new ArgumentException("A category needs a name.");
                }
                if (category.Id == Guid.Empty || DataStore.Data.Categories.Any(c => c.Id == category.Id))
                {
                    category.Id = Guid.NewGuid();
                }
                if (category.ParentId == Guid.Empty || DataStore.Data.Categories.All(c => c.Id != category.ParentId))
                {
                    category.ParentId = DataStore.Data.CategoryRootId;
                }
                if (category.OwnerId == Guid.Empty)
                {
                    category.OwnerId = categoryLong.OwnerEntity?.Id ?? DataStore.Data.LoginUserId;
                }
                if (category.CreatedOn == default)
                {
                    category.CreatedOn = DateTime.UtcNow;
                }
                category.Path = null;
                DataStore.Data.Categories.Add(category);
                return category.Id;
            }
        }

        public CategoryLong Read(Guid id)
        {
            lock (DataStore.Sync)
            {
                Category category = DataStore.ReadCategory(id);
                return category == null ? null : new CategoryLong { Category = category, OwnerEntity = new Entity(EntityType.user, category.OwnerId) };
            }
        }
    }

    public class EntityRelationServiceAgent
    {
        public void Insert(EntityRelation relation)
        {
            lock (DataStore.Sync)
            {
                DataStore.Relate(relation.LeftType, relation.LeftId, relation.RightType, relation.RightId, relation.Type);
            }
        }

        public IList<EntityRelation> ListAllRelations(EntityType leftType, Guid leftId, EntityType rightType, EntityRelationType type)
        {
            lock (DataStore.Sync)
            {
                return DataStore.Copy(DataStore.Relations(leftType, leftId, rightType, type));
            }
        }
    }

    public class DateRangeServiceAgent
    {
        public IList<ContactToCompanyDateRange> LoadAllByContactId(Guid contactId)
        {
            lock (DataStore.Sync)
            {
                return DataStore.Copy(DataStore.Data.DateRanges.Where(d => d.ContactId == contactId));
            }
        }

        public void Refresh(Guid contactId, Guid companyId, IList<ContactToCompanyDateRange> dateRanges)
        {
            lock (DataStore.Sync)
            {
                DataStore.Data.DateRanges.RemoveAll(d => d.ContactId == contactId && d.CompanyId == companyId);
                foreach (ContactToCompanyDateRange dateRange in DataStore.Copy(dateRanges))
                {
                    dateRange.Id = dateRange.Id == Guid.Empty ? Guid.NewGuid() : dateRange.Id;
                    dateRange.ContactId = contactId;
                    dateRange.CompanyId = companyId;
                    DataStore.Data.DateRanges.Add(dateRange);
                }
            }
        }
    }

    public class ServerSettingServiceAgent
    {
        public ServerSetting Get(string key)
        {
            lock (DataStore.Sync)
            {
                return DataStore.Copy(DataStore.Data.ServerSettings.Where(s => s.Key == key)).FirstOrDefault();
            }
        }

        public void SaveOrUpdate(ServerSetting setting)
        {
            lock (DataStore.Sync)
            {
                DataStore.Data.ServerSettings.RemoveAll(s => s.Key == setting.Key);
                DataStore.Data.ServerSettings.Add(EntityCloner.Clone(setting));
            }
        }
    }

    public class TaskServiceAgent
    {
        public EntityListView<TaskListView> LoadAllListView(EntityListViewScope scope)
        {
            lock (DataStore.Sync)
            {
                return new EntityListView<TaskListView> { Data = DataStore.Data.Tasks.Select(t => new TaskListView(t)).ToList() };
            }
        }

        public Task Get(Guid id)
        {
            lock (DataStore.Sync)
            {
                return DataStore.Copy(DataStore.Data.Tasks.Where(t => t.Id == id)).FirstOrDefault();
            }
        }

        public void Save(Task task)
        {
            lock (DataStore.Sync)
            {
                Task copy = EntityCloner.Clone(task);
                if (copy.Id == Guid.Empty)
                {
                    copy.Id = Guid.NewGuid();
                }
                if (copy.CreatedOn == default)
                {
                    copy.CreatedOn = DateTime.UtcNow;
                    copy.CreatedBy = DataStore.Data.LoginUserId;
                }
                DataStore.Data.Tasks.RemoveAll(t => t.Id == copy.Id);
                DataStore.Data.Tasks.Add(copy);
            }
        }

        public void Update(Task task)
        {
            lock (DataStore.Sync)
            {
                int index = DataStore.Data.Tasks.FindIndex(t => t.Id == task.Id);
                if (index < 0)
                {
                    throw new InvalidOperationException($"The task {task.Id} does not exist.");
                }
                DataStore.Data.Tasks[index] = EntityCloner.Clone(task);
            }
        }
    }

    public class CalendarServiceAgent
    {
        public void Insert(CalendarLong calendar, ItemNew itemNew)
        {
            lock (DataStore.Sync)
            {
                CalendarLong copy = EntityCloner.Clone(calendar);
                if (copy.Calendar.OwnerId == Guid.Empty)
                {
                    copy.Calendar.OwnerId = itemNew.UserId;
                }
                DataStore.Data.Calendars.Add(copy);
            }
        }
    }

    public class CalendarCategoryServiceAgent
    {
        public IList<CalendarCategory> ReadAll()
        {
            return DataStore.Copy(DataStore.Data.CalendarCategories);
        }
    }

    public class ProjectPropertyServiceAgent
    {
        public IDictionary<Guid, ProjectProperty> LoadAll()
        {
            return DataStore.Copy(DataStore.Data.ProjectProperties).ToDictionary(p => p.Id);
        }
    }
}

namespace PELDEBEX.Client.Access.Proxy
{
    using PELDEBEX.ServerCluster.Proxy.ServiceAgent;

    public static class ServerProvider
    {
        public static ServerAgent Server { get; } = new ServerAgent();

        public static Guid LoginUserId => DataStore.Data.LoginUserId;

        public static void Load(string dataFilePath)
        {
            ServerData data = DataFileLoader.Read(dataFilePath);
            lock (DataStore.Sync)
            {
                DataStore.Data = data;
            }
        }

        public static void Save(string dataFilePath)
        {
            lock (DataStore.Sync)
            {
                DataFileLoader.Write(dataFilePath, DataStore.Data);
            }
        }
    }
}
