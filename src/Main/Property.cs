using System;
using System.Reflection;

namespace PELDEBEX.Client.Import.Main
{
    /// <summary>
    /// One importable member of an imported entity, and the source column mapped onto it
    /// </summary>
    public class Property
    {
        /// <summary>
        /// MappedColumn equal to this means no source column is mapped to the property.
        /// </summary>
        public const string EmptyMapping = "";

        /// <summary>
        /// Name of the inner property that carries the label of an entry (phone number, address, e-mail address)
        /// </summary>
        internal const string ValueName = "Value";

        public Property(string name, string fullName, string displayName)
        {
            Name = name;
            FullName = fullName;
            DisplayName = displayName;
            // A new property starts with no column mapped and no value; both setters are public,
            // so callers can still assign null.
            MappedColumn = EmptyMapping;
            MappedValue = string.Empty;
        }

        public string Name { get; }

        public string FullName { get; }

        public string DisplayName { get; }

        public string MappedColumn { get; set; }

        public string MappedValue { get; set; }

        /// <summary>
        /// Set only from inside this assembly; it may stay null, which HasInnerProperties treats
        /// like an empty array.
        /// </summary>
        public Property[] InnerProperties { get; internal set; }

        public bool HasInnerProperties
        {
            get { return InnerProperties != null && InnerProperties.Length > 0; }
        }

        /// <summary>
        /// The member written by a plain or inner property; null for an entry or a custom field
        /// </summary>
        internal PropertyInfo Member { get; set; }

        /// <summary>
        /// The list field of the entity that an entry property adds to; null for other properties
        /// </summary>
        internal FieldInfo EntryList { get; set; }

        internal Type EntryType
        {
            // Null when EntryList is null. Otherwise the field type must be generic: for a List<T>
            // field this gives T, and a non-generic type has no argument, so the index throws.
            get { return EntryList?.FieldType.GetGenericArguments()[0]; }
        }
    }
}
