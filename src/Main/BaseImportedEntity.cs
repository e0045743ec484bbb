using System;
using System.Collections.Generic;

namespace PELDEBEX.Client.Import.Main
{
    /// <summary>
    /// Summary description for BaseImportedEntity.
    /// </summary>
    public abstract class BaseImportedEntity
    {
        /// <summary>
        /// Created in the constructor, so it is non-null unless reassigned; keys are columns,
        /// values the raw imported data.
        /// </summary>
        public Dictionary<MetaColumn, object> MetaData;

        /// <summary>
        /// Constructor
        /// </summary>
        protected BaseImportedEntity()
        {
            MetaData = new Dictionary<MetaColumn, object>();
        }

        /// <summary>
        /// Add this entity to the specified list of entities
        /// </summary>
        /// <param name="list"></param>
        public abstract void Add(object list);

        /// <summary>
        /// Imports the MetaData into the Entity
        /// </summary>
        /// <param name="importParam">Parameters for controling the import process</param>
        /// <returns>True if the entire MetaData was imported, False if partially or not imported</returns>
        public abstract bool Import(ImportParam importParam, ref Dictionary<Guid, Guid> categories, ref List<string> errors);

        /// <summary>
        /// Add a meta data to the object
        /// </summary>
        /// <param name="columnName">Column to map this meta data to</param>
        /// <param name="data">The data to add (needs to be of a supported type)</param>
        public void AddMetaData(string columnName, Object data)
        {
            // Each call builds a new key, so an earlier entry is found only if MetaColumn compares
            // by value; a repeated column name then overwrites the old data instead of throwing.
            MetaColumn col = new MetaColumn(columnName);
            if (MetaData.ContainsKey(col))
            {
                MetaData[col] = data;
            }
            else
            {
                MetaData.Add(col, data);
            }
        }

        /// <summary>
        /// Returns a string for describing any errors 
        /// </summary>
        public abstract string ReportError();

        /// <summary>
        /// Returns a string representation of this object
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Reports only the entry count, e.g. three entries give a space, the tag, then "3".
            return " " + PELDEBEX.Client.Global.Constant.NEWS_META_TAG + MetaData.Count;
        }
    }
}
