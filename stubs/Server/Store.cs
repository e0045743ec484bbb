// Stand-in for the CRM server's storage (absent): one in-memory store that holds every entity, relation and
// setting, read from and written back to a plain JSON data file (ServerData.json) with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using PELDEBEX.ServerCluster.Calendar;
using PELDEBEX.ServerCluster.Client;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Extension;
using PELDEBEX.ServerCluster.MetaData;
using PELDEBEX.ServerCluster.Module;
using PELDEBEX.ServerCluster.Object;
using PELDEBEX.ServerCluster.Relation;
using PELDEBEX.ServerCluster.Server;
using PELDEBEX.ServerCluster.Utils;

namespace PELDEBEX.Client.Server
{
    public class UserInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public List<AccessRight> Rights { get; set; } = new List<AccessRight>();
    }

    public class ServerData
    {
        public Guid LoginUserId { get; set; }
        public Guid CategoryRootId { get; set; }
        public List<UserInfo> Users { get; set; } = new List<UserInfo>();
        public List<Category> Categories { get; set; } = new List<Category>();
        public List<TaskStatus> TaskStatuses { get; set; } = new List<TaskStatus>();
        public List<TaskPriority> TaskPriorities { get; set; } = new List<TaskPriority>();
        public List<TaskType> TaskTypes { get; set; } = new List<TaskType>();
        public List<ProjectProperty> ProjectProperties { get; set; } = new List<ProjectProperty>();
        public List<ProjectType> ProjectTypes { get; set; } = new List<ProjectType>();
        public List<ContactMeta> ContactMetas { get; set; } = new List<ContactMeta>();
        public List<CompanyMeta> CompanyMetas { get; set; } = new List<CompanyMeta>();
        public List<ProjectMeta> ProjectMetas { get; set; } = new List<ProjectMeta>();
        public List<CalendarCategory> CalendarCategories { get; set; } = new List<CalendarCategory>();
        public List<ServerSetting> ServerSettings { get; set; } = new List<ServerSetting>();
        public List<ContactLong> Contacts { get; set; } = new List<ContactLong>();
        public List<CompanyLong> Companies { get; set; } = new List<CompanyLong>();
        public List<ProjectLong> Projects { get; set; } = new List<ProjectLong>();
        public List<Task> Tasks { get; set; } = new List<Task>();
        public List<EntityRelation> Relations { get; set; } = new List<EntityRelation>();
        public List<ContactToCompanyDateRange> DateRanges { get; set; } = new List<ContactToCompanyDateRange>();
        public List<CalendarLong> Calendars { get; set; } = new List<CalendarLong>();
    }
}

namespace PELDEBEX.Client.MetaData.Loader
{
    using PELDEBEX.Client.Server;

    public static class DataFileLoader
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Formatting = Formatting.Indented,
            NullValueHandling = NullValueHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new StringEnumConverter(new CamelCaseNamingStrategy()) }
        };

        public static ServerData Read(string path)
        {
            ServerData data = JsonConvert.DeserializeObject<ServerData>(File.ReadAllText(path), Settings) ?? new ServerData();
            data.Contacts.ForEach(c => Normalize(c.Extension, data.ContactMetas));
            data.Companies.ForEach(c => Normalize(c.Extension, data.CompanyMetas));
            data.Projects.ForEach(p => Normalize(p.Extension, data.ProjectMetas));
            return data;
        }

        public static void Write(string path, ServerData data)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(data, Settings));
        }

        private static void Normalize(EntityExtension extension, IEnumerable<CustomFieldMeta> metas)
        {
            if (extension?.Extensions == null)
            {
                return;
            }
            foreach (string name in extension.Extensions.Keys.ToList())
            {
                object value = extension.Extensions[name];
                DataType? dataType = metas.FirstOrDefault(m => m.Name == name)?.DataType;
                if (value is JArray array)
                {
                    value = array.Select(t => t.ToString()).ToList();
                }
                else if (value != null && dataType.HasValue)
                {
                    value = ConvertValue(value, dataType.Value);
                }
                extension.Extensions[name] = value;
            }
        }

        private static object ConvertValue(object value, DataType dataType)
        {
            switch (dataType)
            {
                case DataType.EntityRef:
                    return Guid.Parse(value.ToString());
                case DataType.Date:
                case DataType.DateTime:
                    return Convert.ToDateTime(value);
                case DataType.SignedSmallInt:
                    return Convert.ToInt16(value);
                case DataType.SignedInt:
                    return Convert.ToInt32(value);
                case DataType.SignedBigInt:
                    return Convert.ToInt64(value);
                case DataType.Money:
                    return Convert.ToDecimal(value);
                case DataType.Floating:
                    return Convert.ToDouble(value);
                case DataType.Decimal:
                    return Convert.ToSingle(value);
                case DataType.Bool:
                case DataType.BoolWithNull:
                    return Convert.ToBoolean(value);
                default:
                    return value;
            }
        }
    }
}

namespace PELDEBEX.Client.Access.Cache
{
    using PELDEBEX.Client.Server;

    public static class DataStore
    {
        public static readonly object Sync = new object();

        public static ServerData Data { get; set; } = new ServerData();

        public static List<T> Copy<T>(IEnumerable<T> items)
        {
            lock (Sync)
            {
                return items.Select(EntityCloner.Clone).ToList();
            }
        }

        public static string Key(string text)
        {
            return (text ?? string.Empty).Trim();
        }

        public static bool Same(string left, string right)
        {
            return string.Equals(Key(left), Key(right), StringComparison.OrdinalIgnoreCase);
        }

        public static bool HasRelation(EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, EntityRelationType? type)
        {
            return Data.Relations.Any(r => r.LeftType == leftType && r.LeftId == leftId && r.RightType == rightType && r.RightId == rightId
                                           && (type == null || r.Type == type));
        }

        public static void Relate(EntityType leftType, Guid leftId, EntityType rightType, Guid rightId, EntityRelationType type)
        {
            if (leftId != Guid.Empty && rightId != Guid.Empty && !HasRelation(leftType, leftId, rightType, rightId, type))
            {
                Data.Relations.Add(new EntityRelation { LeftType = leftType, LeftId = leftId, RightType = rightType, RightId = rightId, Type = type });
            }
        }

        public static IEnumerable<EntityRelation> Relations(EntityType leftType, Guid leftId, EntityType rightType, EntityRelationType type)
        {
            return Data.Relations.Where(r => r.LeftType == leftType && r.LeftId == leftId && r.RightType == rightType && r.Type == type).ToList();
        }

        public static List<Entity> Partners(EntityType type, Guid id, params EntityType[] partnerTypes)
        {
            return Data.Relations
                .Select(r => r.LeftType == type && r.LeftId == id ? new Entity(r.RightType, r.RightId)
                           : r.RightType == type && r.RightId == id ? new Entity(r.LeftType, r.LeftId) : null)
                .Where(e => e != null && partnerTypes.Contains(e.EntityType))
                .GroupBy(e => new { e.EntityType, e.Id })
                .Select(g => g.First())
                .ToList();
        }

        public static void RelatePartners(EntityType type, Guid id, IEnumerable<Entity> partners)
        {
            foreach (Entity partner in partners ?? Enumerable.Empty<Entity>())
            {
                if (partner == null || HasRelation(type, id, partner.EntityType, partner.Id, null) || HasRelation(partner.EntityType, partner.Id, type, id, null))
                {
                    continue;
                }
                bool partnerIsLeft = Rank(partner.EntityType) < Rank(type);
                EntityType leftType = partnerIsLeft ? partner.EntityType : type;
                EntityRelationType relationType = leftType == EntityType.category ? EntityRelationType.Link
                    : leftType == EntityType.project ? EntityRelationType.Child : EntityRelationType.NONE;
                if (partnerIsLeft)
                {
                    Relate(partner.EntityType, partner.Id, type, id, relationType);
                }
                else
                {
                    Relate(type, id, partner.EntityType, partner.Id, relationType);
                }
            }
        }

        private static int Rank(EntityType type)
        {
            switch (type)
            {
                case EntityType.category:
                    return 0;
                case EntityType.project:
                    return 1;
                case EntityType.company:
                    return 2;
                case EntityType.contact:
                    return 3;
                default:
                    return 4;
            }
        }

        public static string CategoryPath(Category category, bool withRoot)
        {
            var names = new List<string>();
            for (Category c = category; c != null; c = Data.Categories.FirstOrDefault(p => p.Id == c.ParentId && p.Id != c.Id))
            {
                if (withRoot || c.Id != Data.CategoryRootId)
                {
                    names.Insert(0, c.Name);
                }
                if (names.Count > Data.Categories.Count)
                {
                    break;
                }
            }
            return string.Join(@"\", names);
        }

        public static Category ReadCategory(Guid id)
        {
            Category stored = Data.Categories.FirstOrDefault(c => c.Id == id);
            if (stored == null)
            {
                return null;
            }
            Category category = EntityCloner.Clone(stored);
            category.Path = CategoryPath(stored, true);
            return category;
        }
    }
}
