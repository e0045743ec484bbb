/*
 * Holds one project read from an import source: name, type, description, status, priority, start
 * and due dates, completion and categories. Categories arrive only through Add as a
 * List<ImportCategory>. Import hands the project to Importer.InsertProject and reports success
 * only when a non-empty Guid comes back, and ReportError builds a localized message naming the
 * project.
 */
using System;
using System.Collections.Generic;
using PELDEBEX.ServerCluster.Entity;
using PELDEBEX.ServerCluster.Proxy.ServiceAgent;
using PELDEBEX.Utils.Common;

namespace PELDEBEX.Client.Import.Main
{
    public class ImportedProject : BaseImportedEntity
    {
        #region Property

        private string _Name;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _Type;

        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        private string _Description;

        public string Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        private string _Status;

        public string Status
        {
            get { return _Status; }
            set { _Status = value; }
        }

        private string _Priority;

        public string Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }

        /// <summary>
        /// StartDate and DueDate are non-nullable and not set by the constructor, so a project
        /// imported without dates carries DateTime.MinValue.
        /// </summary>
        private DateTime _StartDate;

        public DateTime StartDate
        {
            get { return _StartDate; }
            set { _StartDate = value; }
        }

        private DateTime _DueDate;

        public DateTime DueDate
        {
            get { return _DueDate; }
            set { _DueDate = value; }
        }

        /// <summary>
        /// A float here, while ImportedTask keeps completion as a decimal; it starts at 0.
        /// </summary>
        private float _PercentComplete;

        public float PercentComplete
        {
            get { return _PercentComplete; }
            set { _PercentComplete = value; }
        }

        public List<ImportCategory> Categories;

        /// <summary>
        /// Column names of the portfolio import
        /// </summary>
        public string TicketId, Email, Company;

        #endregion

        #region Constructor

        /// <summary>
        /// Text fields start empty and categories as an empty list; TicketId, Email and Company
        /// stay null and both dates keep their default value.
        /// </summary>
        public ImportedProject()
        {
            Categories = new List<ImportCategory>();
            Name = string.Empty;
            Type = string.Empty;
            Description = string.Empty;
            Status = string.Empty;
            Priority = string.Empty;
            PercentComplete = 0;
        }

        #endregion

        #region Method

        private void AddCategories(List<ImportCategory> categories)
        {
            Categories.AddRange(categories);
        }

        /// <summary>
        /// Accepts only an object whose runtime type is exactly List&lt;ImportCategory&gt;; null
        /// and every other type, such as phone or address lists, are ignored without error.
        /// </summary>
        public override void Add(object list)
        {
            if (list == null)
                return;

            Type type = list.GetType();
            if (type != typeof(List<ImportCategory>))
                return;

            if (type == typeof(List<ImportCategory>))
            {
                List<ImportCategory> arr = (List<ImportCategory>)list;
                AddCategories(arr);
            }
        }

        public override string ToString()
        {
            // Joins name, start date and metadata count with spaces: a project named Alpha with
            // two metadata entries gives "Alpha", the date, then "2"; the date text follows the
            // current culture.
            string outStr = Name + " " + StartDate + " " + MetaData.Count;

            return outStr;
        }

        /// <summary>
        /// The categories map and errors list go to InsertProject by reference so it can change
        /// them; Guid.Empty counts as failure.
        /// </summary>
        public override bool Import(ImportParam importParam, ref Dictionary<Guid, Guid> categories, ref List<string> errors)
        {
            return Importer.InsertProject(this, importParam, ref categories, ref errors) != Guid.Empty;
        }

        #endregion

        /// <summary>
        /// Unlike the contact version, the project name is used directly, with the lower-cased
        /// project entity name as the first argument.
        /// </summary>
        public override string ReportError()
        {
            string message = Language.LanguageService.GetString("$Error_AddItemFormat",
                new object[] {PELDEBEX.Client.Config.EntityName.Project.ToLower(), Name});

            return message;
        }
    }
}
