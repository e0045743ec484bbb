// Stand-in for the CRM server's entity model (PELDEBEX.ServerCluster.*, absent): the plain data classes,
// enums and small helpers the import module reads and writes; they are held by the in-memory store in Store.cs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace PELDEBEX.ServerCluster.Object
{
    public enum EntityType
    {
        user, contact, company, category, project, task,
        User = user, Contact = contact, Company = company, Category = category, Project = project, Task = task
    }

    public enum EntityRelationType { NONE, Link, Child, Primary, CompanyToContact, WebMail }

    public class Entity
    {
        public Entity()
        {
        }

        public Entity(EntityType entityType, Guid id)
        {
            EntityType = entityType;
            Id = id;
        }

        public EntityType EntityType { get; set; }
        public Guid Id { get; set; }
    }

    public enum ItemType { Calendar }

    public enum ItemDirection { In }

    public class ItemRelation
    {
        public ItemRelation(EntityType entityType, Guid entityId, ItemType itemType, Guid itemId)
        {
            EntityType = entityType;
            EntityId = entityId;
            ItemType = itemType;
            ItemId = itemId;
        }

        public EntityType EntityType { get; set; }
        public Guid EntityId { get; set; }
        public ItemType ItemType { get; set; }
        public Guid ItemId { get; set; }
    }

    public class ItemNew
    {
        public ItemNew(Guid userId, ItemType itemType, Guid itemId, ItemDirection direction, bool hasRelations, bool isRead)
        {
            UserId = userId;
        }

        public Guid UserId { get; }
    }

    public enum BinaryFileUploadType { ContactDocument }

    public class FileUploadArgs
    {
        public FileUploadArgs(Entity entity, BinaryFileUploadType type, string filePath)
        {
            Entity = entity;
            Type = type;
            FilePath = filePath;
        }

        public Entity Entity { get; set; }
        public BinaryFileUploadType Type { get; set; }
        public string FilePath { get; set; }
    }
}

namespace PELDEBEX.ServerCluster.Entity
{
    using PELDEBEX.ServerCluster.Property;

    public abstract class EntityBase
    {
        public Guid Id { get; set; } = Guid.NewGuid();
        public Guid OwnerId { get; set; }
        public Guid CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    public class Contact : EntityBase
    {
        public string Prefix { get; set; }
        public string FirstName { get; set; }
        public string MiddleName { get; set; }
        public string LastName { get; set; }
        public string JobTitle { get; set; }
        public string Homepage { get; set; }
        public string Comment { get; set; }
        public DateTime Birthday { get; set; }
        public bool IfSystem { get; set; }

        public override string ToString()
        {
            return string.Join(" ", new[] { FirstName, MiddleName, LastName }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s.Trim()));
        }
    }

    public class Company : EntityBase
    {
        public string CompanyName { get; set; }
        public string Homepage { get; set; }
        public string Comment { get; set; }
        public bool IfSystem { get; set; }
    }

    public class Category : EntityBase
    {
        public string Name { get; set; }
        public Guid ParentId { get; set; }

        [JsonIgnore]
        public string Path { get; set; }
    }

    public class Project : EntityBase
    {
        public string Name { get; set; }
        public string TicketId { get; set; }
        public string Comment { get; set; }
        public float PercentComplete { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime DueDate { get; set; }
        public Guid Priority { get; set; }
        public Guid Status { get; set; }
        public Guid TypeId { get; set; }
        public bool AllowEditStatus { get; set; }
        public bool AllowEditPercentComplete { get; set; }
        public bool AllowEditAll { get; set; }
        public ItemPanel AllowItemPanels { get; set; }
    }

    public class ProjectShort
    {
        public Guid Id { get; set; }
    }

    public enum ProjectPropertyType { Status, Priority }

    public class ProjectProperty
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ProjectPropertyType PropertyType { get; set; }
    }

    public class ProjectType
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    [Flags]
    public enum ItemPanel { None = 0 }

    public enum AccessRight { Insert, ChangeCategories }

    public class AssignedUserInformation
    {
    }

    public static class UtilityConverter
    {
        private static readonly Regex PhonePattern = new Regex(
            @"^\s*(?:\+(?<cc>\d+)[\s\-\.]*)?(?:\((?<area>[^)]*)\)\s*)?(?<local>.*?)(?:\s*(?:\.|x|ext\.?)\s*(?<ext>\d+))?\s*$",
            RegexOptions.IgnoreCase);

        public static PhoneNumber SetPhone(string number, string label)
        {
            Match match = PhonePattern.Match(number ?? string.Empty);
            return new PhoneNumber
            {
                Label = label,
                CountryCode = match.Groups["cc"].Value,
                AreaCode = match.Groups["area"].Value.Trim(),
                LocalNumber = match.Groups["local"].Value.Trim(),
                Extension = match.Groups["ext"].Value
            };
        }
    }
}

namespace PELDEBEX.ServerCluster.Property
{
    public class EmailAddress
    {
        public string Email { get; set; }
        public string Label { get; set; }
        public bool IsDefault { get; set; }
    }

    public class PhoneNumber
    {
        public string Label { get; set; }
        public string CountryCode { get; set; }
        public string AreaCode { get; set; }
        public string LocalNumber { get; set; }
        public string Extension { get; set; }
        public bool IsSupportSMS { get; set; }
        public bool IsDefault { get; set; }

        [JsonIgnore]
        public string FullNumber
        {
            get
            {
                string number = string.IsNullOrEmpty(CountryCode) ? string.Empty : "+" + CountryCode + " ";
                number += string.IsNullOrEmpty(AreaCode) ? string.Empty : "(" + AreaCode + ") ";
                number += LocalNumber;
                return (string.IsNullOrEmpty(Extension) ? number : number + " x" + Extension).Trim();
            }
        }
    }

    public class PostAddress
    {
        public string Label { get; set; }
        public string Street1 { get; set; }
        public string Street2 { get; set; }
        public string Street3 { get; set; }
        public string Street4 { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string Zip { get; set; }
        public string Country { get; set; }
        public bool IsDefault { get; set; }

        public override string ToString()
        {
            string cityLine = string.Join(" ", new[] { Zip, City }.Where(s => !string.IsNullOrWhiteSpace(s)));
            string address = string.Join(", ", new[] { Street1, Street2, Street3, Street4, cityLine, Region, Country }.Where(s => !string.IsNullOrWhiteSpace(s)));
            return string.IsNullOrEmpty(Label) ? address : Label + ": " + address;
        }
    }
}

namespace PELDEBEX.ServerCluster.IM
{
    using PELDEBEX.ServerCluster.Object;

    public class IMAccount
    {
        public EntityType EntityType { get; set; }
        public Guid EntityId { get; set; }
        public string Skype { get; set; }
        public string Facebook { get; set; }
        public string LinkedIn { get; set; }
        public string Twitter { get; set; }
    }
}

namespace PELDEBEX.ServerCluster.Extension
{
    public class ExtensionValues : Dictionary<string, object>
    {
        public new object this[string name]
        {
            get { return TryGetValue(name, out object value) ? value : null; }
            set { base[name] = value; }
        }
    }

    public abstract class EntityExtension
    {
        public Guid Id { get; set; }
        public bool IsRemoved { get; set; }
        public ExtensionValues Extensions { get; set; } = new ExtensionValues();
    }

    public class ContactExtension : EntityExtension
    {
    }

    public class CompanyExtension : EntityExtension
    {
    }

    public class ProjectExtension : EntityExtension
    {
    }
}

namespace PELDEBEX.ServerCluster.MetaData
{
    using PELDEBEX.Client.Access.Cache;

    public enum DataType
    {
        String, Text, Varchar, MultiSelectList, EntityRef, Date, DateTime, Procentage, SignedSmallInt, SignedInt,
        SignedBigInt, Money, Floating, Decimal, Bool, BoolWithNull
    }

    public abstract class CustomFieldMeta
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public DataType DataType { get; set; }
    }

    public class ContactMeta : CustomFieldMeta
    {
    }

    public class CompanyMeta : CustomFieldMeta
    {
    }

    public class ProjectMeta : CustomFieldMeta
    {
    }

    public abstract class TaskProperty
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
    }

    public class TaskStatus : TaskProperty
    {
    }

    public class TaskPriority : TaskProperty
    {
    }

    public class TaskType : TaskProperty
    {
    }

    public static class TaskGlobal
    {
        public static IList<TaskStatus> TaskStatuses => DataStore.Copy(DataStore.Data.TaskStatuses);
        public static IList<TaskPriority> TaskPriorities => DataStore.Copy(DataStore.Data.TaskPriorities);
        public static IList<TaskType> TaskTypes => DataStore.Copy(DataStore.Data.TaskTypes);
    }
}

namespace PELDEBEX.ServerCluster.Client
{
    using PELDEBEX.ServerCluster.Entity;
    using PELDEBEX.ServerCluster.Extension;
    using PELDEBEX.ServerCluster.IM;
    using PELDEBEX.ServerCluster.MetaData;
    using PELDEBEX.ServerCluster.Property;
    using Entity = PELDEBEX.ServerCluster.Object.Entity;

    public class ContactLong
    {
        public Contact Contact { get; set; }
        public Entity OwnerEntity { get; set; }
        public IList<Entity> BusinessEntities { get; set; } = new List<Entity>();
        public IList<EmailAddress> EmailAddresses { get; set; } = new List<EmailAddress>();
        public IList<PhoneNumber> PhoneNumbers { get; set; } = new List<PhoneNumber>();
        public IList<PostAddress> PostAddresses { get; set; } = new List<PostAddress>();
        public IList<BusinessCardLong> BusinessCards { get; set; } = new List<BusinessCardLong>();
        public IMAccount IMAccount { get; set; }
        public ContactExtension Extension { get; set; }
    }

    public class CompanyLong
    {
        public Company Company { get; set; }
        public Entity OwnerEntity { get; set; }
        public IList<Entity> BusinessEntities { get; set; } = new List<Entity>();
        public IList<EmailAddress> EmailAddresses { get; set; } = new List<EmailAddress>();
        public IList<PhoneNumber> PhoneNumbers { get; set; } = new List<PhoneNumber>();
        public IList<PostAddress> PostAddresses { get; set; } = new List<PostAddress>();
        public IMAccount IMAccount { get; set; }
        public CompanyExtension Extension { get; set; }

        [JsonIgnore]
        public IList<CompanyMeta> CompanyMetas { get; set; }
    }

    public class ProjectLong
    {
        public Project Project { get; set; }
        public Entity OwnerEntity { get; set; }
        public IList<Entity> BusinessEntities { get; set; } = new List<Entity>();
        public IList<Entity> MemberEntities { get; set; } = new List<Entity>();
        public ProjectExtension Extension { get; set; }

        [JsonIgnore]
        public IList<ProjectMeta> ProjectMetas { get; set; }
    }

    public class CategoryLong
    {
        public Category Category { get; set; }
        public Entity OwnerEntity { get; set; }
    }

    public class BusinessCardLong
    {
    }
}

namespace PELDEBEX.ServerCluster.Module
{
    public class ContactToCompanyDateRange
    {
        public Guid Id { get; set; }
        public Guid ContactId { get; set; }
        public Guid CompanyId { get; set; }
        public string ContactFirstName { get; set; }
        public string ContactLastName { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public string Comment { get; set; }
    }
}

namespace PELDEBEX.ServerCluster.Relation
{
    using PELDEBEX.ServerCluster.Object;

    public class EntityRelation
    {
        public EntityRelationType Type { get; set; }
        public EntityType LeftType { get; set; }
        public Guid LeftId { get; set; }
        public EntityType RightType { get; set; }
        public Guid RightId { get; set; }
    }
}

namespace PELDEBEX.ServerCluster.Calendar
{
    using PELDEBEX.ServerCluster.Entity;
    using PELDEBEX.ServerCluster.MetaData;
    using PELDEBEX.ServerCluster.Object;

    public enum CalendarType { Meeting }

    public enum RecurrenceType { None }

    public class Calendar : EntityBase
    {
        public CalendarType CalendarType { get; set; }
        public bool IsPELDEBEXMeeting { get; set; }
        public string Subject { get; set; }
        public string Location { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public bool AllDay { get; set; }
        public Guid VisualLabelId { get; set; }
        public int VisualStatusId { get; set; }
        public Guid ModifiedBy { get; set; }
        public string Organizer { get; set; }
        public string UID { get; set; }
        public RecurrenceType RecurrenceType { get; set; }
    }

    public class Recurrence
    {
    }

    public class Reminder
    {
    }

    public class CalendarLong
    {
        public Calendar Calendar { get; set; }
        public Recurrence Recurrence { get; set; }
        public string BodyText { get; set; }
        public string TempLoc { get; set; }
        public FileUploadArgs FileUploadArgs { get; set; }
        public List<Reminder> Reminders { get; set; }
        public List<ItemRelation> ItemRelations { get; set; }
    }

    public class CalendarCategory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
    }

    public class Task : EntityBase
    {
        public string Subject { get; set; }
        public string Description { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public decimal PercentComplete { get; set; }
        public TaskStatus Status { get; set; }
        public TaskPriority Priority { get; set; }
        public TaskType Type { get; set; }
    }

    public enum EntityListViewScope { Public }

    public class TaskListView
    {
        public TaskListView(Task task)
        {
            Id = task.Id;
            Subject = task.Subject;
        }

        public Guid Id { get; }
        public string Subject { get; }
    }

    public class EntityListView<T>
    {
        public List<T> Data { get; set; } = new List<T>();
    }
}

namespace PELDEBEX.ServerCluster.Server
{
    public class ServerSetting
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}

namespace PELDEBEX.ServerCluster.License
{
    public enum ClientFeatureType { ProjectInterface }
}

namespace PELDEBEX.ServerCluster.Utils
{
    public static class EntityCloner
    {
        public static T Clone<T>(T value)
        {
            return (T)Copy(value, typeof(T));
        }

        private static object Copy(object value, Type declaredType)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            Type type = value.GetType();
            if (value is Array array)
            {
                Type elementType = type.GetElementType();
                if (declaredType.IsInterface)
                {
                    var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
                    foreach (object item in array)
                    {
                        list.Add(Copy(item, elementType));
                    }
                    return list;
                }
                Array copy = Array.CreateInstance(elementType, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(Copy(array.GetValue(i), elementType), i);
                }
                return copy;
            }
            if (value is System.Collections.IDictionary dictionary)
            {
                var copy = (System.Collections.IDictionary)Activator.CreateInstance(type);
                foreach (System.Collections.DictionaryEntry entry in dictionary)
                {
                    copy[entry.Key] = Copy(entry.Value, typeof(object));
                }
                return copy;
            }
            if (value is System.Collections.IList source && type.IsGenericType)
            {
                var copy = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (object item in source)
                {
                    copy.Add(Copy(item, type.GetGenericArguments()[0]));
                }
                return copy;
            }
            object target = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    field.SetValue(target, Copy(field.GetValue(value), field.FieldType));
                }
            }
            return target;
        }
    }
}

namespace PELDEBEX.ServerCluster.Proxy.ServiceAgent
{
    public static class PhoneNumberUtil
    {
        private static readonly string[] SmsLabels = { "mobile", "cell", "handy", "sms" };

        public static bool IsSupportSMS(string label)
        {
            return !string.IsNullOrEmpty(label) && SmsLabels.Any(s => label.IndexOf(s, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
