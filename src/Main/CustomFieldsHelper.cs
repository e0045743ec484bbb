/*
 * Lists the custom fields that an import target type can carry and converts raw imported values to
 * each field's data type. The type argument picks the metadata: ImportedProject uses project
 * fields, and ImportedContact uses contact fields followed by company fields. The metadata lists
 * are static and are loaded once per closed generic type. GetCustomFields reloads and replaces
 * them, so later lookups by Convert use the newest loaded lists. Convert finds a field's DataType,
 * defaulting to String, and hands the value to DataHelper.Convert.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.Extensions.Logging;
using PELDEBEX.Client.Access.Proxy;
using PELDEBEX.ServerCluster.MetaData;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Client.Import.Main
{
    public abstract class CustomFieldsHelper<T>
    {
        /// <summary>
        /// Being static in a generic class, one logger exists per closed type T.
        /// </summary>
        private static readonly ILogger Logger = AppLogger.CreateLogger(MethodBase.GetCurrentMethod()?.DeclaringType);

        /// <summary>
        /// Runs once per closed type, such as CustomFieldsHelper&lt;ImportedContact&gt;, before any
        /// static member is used, so the lists are filled before GetFieldDataType reads them.
        /// </summary>
        static CustomFieldsHelper()
        {
            ContactMetaFields = ServerProvider.Server.ContactMetaDB.LoadAll();
            CompanyMetaFields = ServerProvider.Server.CompanyMetaDB.LoadAll();
            ProjectMetaFields = ServerProvider.Server.ProjectMetaDB.LoadAll();
        }

        public static IList<ContactMeta> ContactMetaFields { get; private set; }
        public static IList<CompanyMeta> CompanyMetaFields { get; private set; }
        public static IList<ProjectMeta> ProjectMetaFields { get; private set; }

        /// <summary>
        /// Returns field name to description for T, or an empty dictionary when T is neither import
        /// type or loading fails.
        /// </summary>
        public static Dictionary<string, string> GetCustomFields()
        {
            try
            {
                if (typeof(T) == typeof(ImportedProject))
                {
                    var result = new Dictionary<string, string>();
                    // Reloading also replaces the cached list that Convert's type lookup searches.
                    ProjectMetaFields = ServerProvider.Server.ProjectMetaDB.LoadAll();
                    foreach (var meta in ProjectMetaFields)
                    {
                        // Unlike the contact branch, there is no key check here: a repeated
                        // project field name makes Add throw, and the catch then leads to an empty
                        // result.
                        result.Add(meta.Name, meta.Description);
                    }

                    return result;
                }

                if (typeof(T) == typeof(ImportedContact))
                {
                    var result = new Dictionary<string, string>();
                    ContactMetaFields = ServerProvider.Server.ContactMetaDB.LoadAll();
                    foreach (var meta in ContactMetaFields)
                    {
                        // Contact fields are added first, so on a name shared with a company field
                        // the contact description is kept.
                        if (!result.ContainsKey(meta.Name))
                            result.Add(meta.Name, meta.Description);
                    }

                    CompanyMetaFields = ServerProvider.Server.CompanyMetaDB.LoadAll();
                    foreach (var meta in CompanyMetaFields)
                    {
                        if (!result.ContainsKey(meta.Name))
                            result.Add(meta.Name, meta.Description);
                    }

                    return result;
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Failed to load entity fields");
            }

            return new Dictionary<string, string>();
        }

        /// <summary>
        /// Searches T's metadata by exact, case-sensitive name. It falls back to String when the
        /// name is absent, when T matches neither type, or when a lookup throws.
        /// </summary>
        private static DataType GetFieldDataType(string fieldName)
        {
            var result = DataType.String;
            try
            {
                if (typeof(T) == typeof(ImportedProject))
                {
                    foreach (var projectMeta in ProjectMetaFields)
                    {
                        if (projectMeta.Name == fieldName) return projectMeta.DataType;
                    }
                }
                else if (typeof(T) == typeof(ImportedContact))
                {
                    // Contacts are searched before companies, matching the precedence
                    // GetCustomFields uses.
                    foreach (var contactMeta in ContactMetaFields)
                    {
                        if (contactMeta.Name == fieldName) return contactMeta.DataType;
                    }

                    foreach (var companyMeta in CompanyMetaFields)
                    {
                        if (companyMeta.Name == fieldName) return companyMeta.DataType;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Failed to get field data typ");
            }

            return result;
        }

        /// <summary>
        /// Returns null for unknown data types, for Procentage, and for any failure, which is
        /// logged.
        /// </summary>
        public static object Convert(string fieldName, object data)
        {
            var dataType = GetFieldDataType(fieldName);
            try
            {
                switch (dataType)
                {
                    case DataType.String:
                    case DataType.Text:
                        return DataHelper.Convert(typeof(string), data);
                    case DataType.MultiSelectList:
                        // A single value becomes a one-element list. Empty or whitespace text
                        // gives an empty list rather than null.
                        var strData = DataHelper.Convert(typeof(string), data) as string;
                        if (!string.IsNullOrWhiteSpace(strData))
                            return new List<string>(new[] { strData });
                        return new List<string>();
                    case DataType.EntityRef:
                        // If the string conversion fails and yields null, the Guid constructor
                        // throws, and the catch returns null.
                        return new Guid((string)DataHelper.Convert(typeof(string), data));
                    case DataType.Date:
                        // DataHelper converts to UTC by default before the time part is dropped,
                        // so a local time just after midnight in a zone ahead of UTC lands on the
                        // previous day.
                        return ((DateTime)DataHelper.Convert(typeof(DateTime), data)).Date;
                    case DataType.DateTime:
                        return DataHelper.Convert(typeof(DateTime), data);
                    case DataType.Procentage:
                        return null;
                    case DataType.SignedSmallInt:
                        return DataHelper.Convert(typeof(short), data);
                    case DataType.SignedInt:
                        return DataHelper.Convert(typeof(int), data);
                    case DataType.SignedBigInt:
                        return DataHelper.Convert(typeof(long), data);
                    case DataType.Money:
                        return DataHelper.Convert(typeof(decimal), data);
                    case DataType.Floating:
                        return DataHelper.Convert(typeof(double), data);
                    case DataType.Decimal:
                        return DataHelper.Convert(typeof(decimal), data);
                    case DataType.Bool:
                    case DataType.BoolWithNull:
                        return DataHelper.Convert(typeof(bool), data);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(e, "Failed to convert data");
            }

            return null;
        }
    }
}
