/*
 * Turns each row of a DataTable into a new T by reflection and imports the rows on a pool thread.
 * GetProperties caches the mappable members once: plain read/write properties, List<> fields as
 * entry properties with inner properties, and custom fields. The caller sets MappedColumn on those
 * cached objects and then calls ImportData. ImportData runs Import, which builds each entity
 * through CreateEntity and SetValue and reports through OnProgress and OnDone from the pool
 * thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using Microsoft.Extensions.Logging;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Client.Import.Main
{
    /// <summary>
    /// Describes the importable members of T as properties to map, and imports the rows of a table into T entities
    /// </summary>
    public class EntityReflectionHelper<T> : IImporter where T : BaseImportedEntity, new()
    {
        private static readonly ILogger Logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Null until GetProperties first fills it, and AddProperty appends to it. The arrays
        /// GetProperties returns hold these same instances, so mappings set on them persist.
        /// </summary>
        private List<Property> m_properties;

        /// <summary>
        /// Raised for each row on the pool thread; for 3 rows the counts are 1, 2 and 3 of 3.
        /// </summary>
        public event ProgressDlg OnProgress;
        public event DoneDlg OnDone;

        public Property[] GetProperties()
        {
            if (m_properties == null)
            {
                m_properties = new List<Property>();
                foreach (PropertyInfo info in typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance))
                {
                    // IsPlainType unwraps Nullable, so an int? property is offered, while
                    // list-typed or class-typed properties are not.
                    if (info.CanRead && info.CanWrite && IsPlainType(info.PropertyType))
                    {
                        m_properties.Add(new Property(info.Name, info.Name, DataHelper.GetDisplayName(info.Name)) { Member = info });
                    }
                }

                foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (field.FieldType.IsGenericType && field.FieldType.GetGenericTypeDefinition() == typeof(List<>))
                    {
                        m_properties.Add(CreateEntryProperty(field, field.Name));
                    }
                }

                // Custom fields get neither Member nor EntryList, which is what sends them to
                // AddMetaData in CreateEntity.
                foreach (KeyValuePair<string, string> customField in CustomFieldsHelper<T>.GetCustomFields())
                {
                    string displayName = string.IsNullOrEmpty(customField.Value) ? customField.Key : customField.Value;
                    m_properties.Add(new Property(customField.Key, customField.Key, displayName));
                }
            }

            return m_properties.ToArray();
        }

        public Property AddProperty(Type propertyType)
        {
            GetProperties();
            Property first = m_properties.FirstOrDefault(p => p.EntryType == propertyType);
            if (first == null)
            {
                return null;
            }

            // The suffix counts every entry property of that type. With one Phones field the new
            // FullName is Phones2 and the next is Phones3, while Name stays the field name.
            int number = m_properties.Count(p => p.EntryType == propertyType) + 1;
            Property property = CreateEntryProperty(first.EntryList, first.Name + number);
            m_properties.Add(property);
            return property;
        }

        public void ImportData(DataTable data, ImportParam importParam)
        {
            Property[] properties = GetProperties();
            // ImportData returns before any row is read, and only OnDone tells the caller that the
            // import has ended.
            System.Threading.Tasks.Task.Run(() => Import(data, importParam, properties));
        }

        private void Import(DataTable data, ImportParam importParam, Property[] properties)
        {
            var errors = new List<string>();
            // Shared by ref across all rows, so what one row adds reaches the rows after it.
            var categories = new Dictionary<Guid, Guid>();
            bool success = Importer.Init();
            try
            {
                int total = data.Rows.Count;
                // After Init, success changes only in the catch, so one throwing row ends the
                // import, and the rows before it have already been imported.
                for (int index = 0; success && index < total; index++)
                {
                    T entity = CreateEntity(data, data.Rows[index], properties);
                    entity.Import(importParam, ref categories, ref errors);
                    OnProgress?.Invoke(this, index + 1, 0, total, entity.ToString());
                }
            }
            catch (Exception exception)
            {
                Logger.LogError(exception, "ImportData");
                errors.Add(exception.Message);
                success = false;
            }

            // Raised once, after the loop or after a caught exception. When Init returns false, no
            // row is read and errors is empty.
            OnDone?.Invoke(this, success, errors);
        }

        private static T CreateEntity(DataTable data, DataRow row, Property[] properties)
        {
            var entity = new T();
            foreach (Property property in properties)
            {
                if (property.HasInnerProperties)
                {
                    // An entry is built only when a non-Value inner property is mapped to a column
                    // of this table, so a row with only the label mapped adds no entry.
                    if (!property.InnerProperties.Any(p => p.Name != Property.ValueName && IsMapped(data, p)))
                    {
                        continue;
                    }

                    object entry = Activator.CreateInstance(property.EntryType);
                    foreach (Property inner in property.InnerProperties)
                    {
                        SetValue(entry, inner, data, row);
                    }

                    IList list = (IList)Activator.CreateInstance(property.EntryList.FieldType);
                    list.Add(entry);
                    entity.Add(list);
                }
                else if (property.Member != null)
                {
                    SetValue(entity, property, data, row);
                }
                else if (IsMapped(data, property) && row[property.MappedColumn] != DBNull.Value)
                {
                    entity.AddMetaData(property.Name, row[property.MappedColumn]);
                }
            }

            return entity;
        }

        private static void SetValue(object target, Property property, DataTable data, DataRow row)
        {
            if (!IsMapped(data, property) || row[property.MappedColumn] == DBNull.Value)
            {
                return;
            }

            object value = DataHelper.Convert(property.Member.PropertyType, row[property.MappedColumn]);
            // A null from Convert, like an unmapped column or a DBNull cell, leaves the member at
            // its constructed value.
            if (value != null)
            {
                property.Member.SetValue(target, value);
            }
        }

        private static bool IsMapped(DataTable data, Property property)
        {
            return !string.IsNullOrEmpty(property.MappedColumn) && data.Columns.Contains(property.MappedColumn);
        }

        private static Property CreateEntryProperty(FieldInfo field, string fullName)
        {
            var property = new Property(field.Name, fullName, DataHelper.GetDisplayName(field.Name)) { EntryList = field };
            Type entryType = property.EntryType;
            // Unlike top-level properties, inner ones are not filtered by IsPlainType. A fullName
            // of Phones2 gives inner FullNames like Phones2.Label, and the Label member is named
            // Value.
            property.InnerProperties = entryType.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(info => info.CanRead && info.CanWrite)
                .Select(info => new Property(info.Name == "Label" ? Property.ValueName : info.Name,
                    fullName + "." + info.Name, DataHelper.GetDisplayName(info.Name)) { Member = info })
                .ToArray();
            return property;
        }

        private static bool IsPlainType(Type type)
        {
            Type plain = Nullable.GetUnderlyingType(type) ?? type;
            // Enums, Guid and TimeSpan are not primitive, so properties of those types are not
            // offered.
            return plain.IsPrimitive || plain == typeof(string) || plain == typeof(DateTime) || plain == typeof(decimal);
        }
    }
}
